using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace CallaTo
{
    /// <summary>
    /// The mail queue Pending.xml and the favourite-report list FavouriteReport.xml, both in the
    /// SAPLMAILERPATH folder. Pending.xml is &lt;PendingMails&gt; with one &lt;PendingMail&gt; per
    /// mail, holding one element per PenddingXml property (the sender as MailFrom).
    /// </summary>
    public class ImportXmlData
    {
        public class PenddingXml
        {
            public String ID { get; set; }
            public String ScheduledDateTime { get; set; }
            public String MailForm { get; set; }
            public String MailTo { get; set; }
            public String MailCC { get; set; }
            public String MailBCC { get; set; }
            public String MailImportance { get; set; }
            public String MailSubjet { get; set; }
            public String MailBody { get; set; }
            public String MailAs { get; set; }
            public String MailBodyFormat { get; set; }
            public String MailAttachmentsPath { get; set; }
            public String SentOn { get; set; }
            public String ZipAttachement { get; set; }
        }

        // The same entry as the favourite-report mailer spells it.
        public class PendingMailXML : PenddingXml
        {
            public String MailFrom { get { return MailForm; } set { MailForm = value; } }
        }

        public class FavouriteReport
        {
            public String Id { get; set; }
            public String ExecutedOn { get; set; }
        }

        private static String elementName(PropertyInfo p)
        {
            return p.Name == "MailForm" ? "MailFrom" : p.Name;
        }

        /// <summary>
        /// Reads every queued mail from Pending.xml in the SAPLMAILERPATH folder of the settings
        /// table. A missing file gives an empty list.
        /// </summary>
        public List<PenddingXml> ReadToPendingMailXml()
        {
            List<PenddingXml> mails = new List<PenddingXml>();
            String path = Path.Combine(new TestMailImport().getSettings("SAPLMAILERPATH"), "Pending.xml");
            if (!File.Exists(path)) return mails;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                PenddingXml mail = new PenddingXml();
                foreach (PropertyInfo p in typeof(PenddingXml).GetProperties())
                {
                    if (node[elementName(p)] != null) p.SetValue(mail, node[elementName(p)].InnerText, null);
                }
                mails.Add(mail);
            }
            return mails;
        }

        /// <summary>
        /// Appends the mail to folder\Pending.xml, creating the file if needed. Serves
        /// PendingMailXML entries too.
        /// </summary>
        public void insertXmlNodePendingMail(String folder, PenddingXml mail)
        {
            String path = Path.Combine(folder, "Pending.xml");
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path)) doc.Load(path);
            else doc.AppendChild(doc.CreateElement("PendingMails"));
            XmlElement node = doc.CreateElement("PendingMail");
            foreach (PropertyInfo p in typeof(PenddingXml).GetProperties())
            {
                // An empty value is left as an empty element; indenting would put a line break inside.
                String value = Convert.ToString(p.GetValue(mail, null));
                XmlNode field = node.AppendChild(doc.CreateElement(elementName(p)));
                if (value != "") field.InnerText = value;
            }
            doc.DocumentElement.AppendChild(node);
            doc.Save(path);
        }

        /// <summary>
        /// Sets ExecutedOn of the entry with the given Id in folder\FavouriteReport.xml
        /// (&lt;FavouriteReports&gt; of &lt;FavouriteReport&gt; with Id and ExecutedOn elements).
        /// Returns false if the file or the entry is missing.
        /// </summary>
        public bool updateXmlNodeFavouriteReport(String folder, FavouriteReport report)
        {
            String path = Path.Combine(folder, "FavouriteReport.xml");
            if (!File.Exists(path)) return false;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node["Id"] != null && node["Id"].InnerText == report.Id)
                {
                    if (node["ExecutedOn"] == null) node.AppendChild(doc.CreateElement("ExecutedOn"));
                    node["ExecutedOn"].InnerText = report.ExecutedOn;
                    doc.Save(path);
                    return true;
                }
            }
            return false;
        }
    }
}
