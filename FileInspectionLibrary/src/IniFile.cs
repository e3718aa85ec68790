/*
 * Reads and writes keys in a Windows INI file through the kernel32 private-profile functions.
 */
using System.Runtime.InteropServices;
using System.Text;

public class IniFile
{
    /// <summary>
    /// Public and read on every call, so changing it redirects later reads and writes.
    /// </summary>
    public string path;

    [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    public IniFile(string INIPath)
    {
        path = INIPath;
    }

    public void IniWriteValue(string Section, string Key, string Value)
    {
        WritePrivateProfileString(Section, Key, Value, path);
    }

    public string IniReadValue(string Section, string Key)
    {
        StringBuilder temp = new StringBuilder(255);
        // A missing key returns the empty default, and the 255-character buffer cuts longer values
        // short.
        GetPrivateProfileString(Section, Key, "", temp, 255, path);
        return temp.ToString();
    }
}
