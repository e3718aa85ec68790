using System;
using System.Linq;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.IO;
using System.Xml.XPath;

namespace FileInspectionLibrary
{
   /// <summary>
   /// Encrypts or decrypts the first DistSettings element of a settings file in place, using an RSA
   /// key kept in a named machine key container.
   /// </summary>
   public  class EncryptDecryptSettings
    {
        /// <summary>
        /// Does nothing when the file is missing. Errors are written to the console only, so the
        /// caller cannot tell whether the file was encrypted.
        /// </summary>
        public void SetEncryptSchedular(string distFilePath)
          {
              XmlDocument xmlDoc = new XmlDocument();
              if (File.Exists(distFilePath))
              {
                  xmlDoc.PreserveWhitespace = true;
                  xmlDoc.Load(distFilePath);


                  // Create a new CspParameters object to specify
                  // a key container.
                  CspParameters cspParams = new CspParameters();
                  // Encrypt and decrypt must name the same container; RSACryptoServiceProvider
                  // creates the key there if absent, so decrypting on a machine without it gets a
                  // fresh key that cannot open the file.
                  cspParams.KeyContainerName = "XML_ENC_RSA_KEY";

                  // Create a new RSA key and save it in the container.  This key will encrypt
                  // a symmetric key, which will then be encryped in the XML document.
                  RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);

                  try
                  {
                      // Encrypt the "DistSettings" element.
                      Encrypt(xmlDoc, "DistSettings", "EncryptedElement1", rsaKey, "rsaKey");
                      // Saved only after a successful Encrypt; on failure the file on disk is
                      // unchanged.
                      xmlDoc.Save(distFilePath);
                  }
                  catch (Exception e)
                  {
                      Console.WriteLine(e.Message);
                  }
                  finally
                  {
                      // Clear the RSA key.
                      rsaKey.Clear();
                  }
              }
         }
        /// <summary>
        /// Reverses SetEncryptSchedular, writing plain XML back to the same path; the key name
        /// passed must match the one used when encrypting.
        /// </summary>
        public void SetDecryptSchedular(string distFilePath)
          {
              XmlDocument xmlDoc = new XmlDocument();
              if (File.Exists(distFilePath))
              {



                  xmlDoc.PreserveWhitespace = true;
                  xmlDoc.Load(distFilePath);

                  // Create a new CspParameters object to specify
                  // a key container.
                  CspParameters cspParams = new CspParameters();
                  cspParams.KeyContainerName = "XML_ENC_RSA_KEY";

                  // Get the RSA key held in the container.
                  RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);

                  try
                  {
                      // Decrypt the encrypted element.
                      Decrypt(xmlDoc, rsaKey, "rsaKey");
                      // Saves even if the document held no encrypted data, which rewrites the file
                      // unchanged.
                      xmlDoc.Save(distFilePath);
                  }
                  catch (Exception e)
                  {
                      Console.WriteLine(e.Message);
                      throw;
                  }
                  finally
                  {
                      // Clear the RSA key.
                      rsaKey.Clear();
                  }
              }
          }
        /// <summary>
        /// Function to Encrypt XML Element.
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="ElementToEncrypt"></param>
        /// <param name="EncryptionElementID"></param>
        /// <param name="Alg"></param>
        /// <param name="KeyName"></param>
        public void Encrypt(XmlDocument Doc, string ElementToEncrypt, string EncryptionElementID, RSA Alg, string KeyName)
        {

            // Check the arguments.  
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (ElementToEncrypt == null)
                throw new ArgumentNullException("ElementToEncrypt");
            if (EncryptionElementID == null)
                throw new ArgumentNullException("EncryptionElementID");
            if (Alg == null)
                throw new ArgumentNullException("Alg");
            if (KeyName == null)
                throw new ArgumentNullException("KeyName");

            ////////////////////////////////////////////////
            // Find the specified element in the XmlDocument
            // object and create a new XmlElemnt object.
            ////////////////////////////////////////////////

            XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt)[0] as XmlElement;

            // Throw an XmlException if the element was not found.
            if (elementToEncrypt == null)
            {
                throw new XmlException("The specified element was not found");

            }
            RijndaelManaged sessionKey = null;

            try
            {
                // Create a new instance of the EncryptedXml class 
                // and use it to encrypt the XmlElement with the 
                // a new random symmetric key.
                sessionKey = new RijndaelManaged();
                // KeySize 256 must match the AES-256 method URI recorded below, or the reader will
                // use the wrong algorithm.
                sessionKey.KeySize = 256;

                EncryptedXml eXml = new EncryptedXml();

                // false encrypts the whole element, tags included, not just its content; the
                // replacement below must use the same flag.
                byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, sessionKey, false);

                ////////////////////////////////////////////////
                // Construct an EncryptedData object and populate
                // it with the desired encryption information.
                ////////////////////////////////////////////////


                EncryptedData edElement = new EncryptedData();
                edElement.Type = EncryptedXml.XmlEncElementUrl;
                edElement.Id = EncryptionElementID;


                // Create an EncryptionMethod element so that the 
                // receiver knows which algorithm to use for decryption.
                edElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);

                // Encrypt the session key and add it to an EncryptedKey element.
                EncryptedKey encryptedKeyElement = new EncryptedKey();

                // false selects PKCS#1 v1.5 padding, which is why the RSA 1.5 method URI is
                // recorded for this key.
                byte[] encryptedKey = EncryptedXml.EncryptKey(sessionKey.Key, Alg, false);

                encryptedKeyElement.CipherData = new CipherData(encryptedKey);

                encryptedKeyElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

                // Create a new DataReference element
                // for the KeyInfo element.  This optional
                // element specifies which EncryptedData 
                // uses this key.  An XML document can have 
                // multiple EncryptedData elements that use
                // different keys.
                DataReference dRef = new DataReference();

                // Specify the EncryptedData URI. 
                dRef.Uri = "#" + EncryptionElementID;

                // Add the DataReference to the EncryptedKey.
                encryptedKeyElement.AddReference(dRef);


                // Add the encrypted key to the 
                // EncryptedData object.

                edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKeyElement));

                //Create an element to store the key name in. To comply with
                //the XML Encryption specification, this must be in the "http://www.w3.org/2000/09/xmldsig#" namespace.
                KeyInfoName keyInfoName = new KeyInfoName();
                // Decrypt finds the RSA key by this name, so it must match the name given to
                // AddKeyNameMapping.
                keyInfoName.Value = KeyName;

                //Add the KeyName to the EncryptedKey.
                encryptedKeyElement.KeyInfo.AddClause(keyInfoName);

                // Add the encrypted element data to the 
                // EncryptedData object.
                edElement.CipherData.CipherValue = encryptedElement;



                ////////////////////////////////////////////////
                // Replace the element from the original XmlDocument
                // object with the EncryptedData element.
                ////////////////////////////////////////////////
                EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);


            }
            catch (Exception e)
            {
                // re-throw the exception.
                throw e;
            }
            finally
            {
                // Clearing the session key only after ReplaceElement keeps it usable for the whole
                // encryption.
                if (sessionKey != null)
                {
                    sessionKey.Clear();
                }
            }

        }
        /// <summary>
        /// Method to Decrypt XML Element.
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="Alg"></param>
        /// <param name="KeyName"></param>
        public void Decrypt(XmlDocument Doc, RSA Alg, string KeyName)
        {
            // Check the arguments.  
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (Alg == null)
                throw new ArgumentNullException("Alg");
            if (KeyName == null)
                throw new ArgumentNullException("KeyName");
            ////////////////////////////////////////////////
            // Create a new EncryptedXml object.
            ////////////////////////////////////////////////
            EncryptedXml exml = new EncryptedXml(Doc);

            // Add a key-name mapping.
            // This method can only decrypt documents
            // that present the specified key name.
            exml.AddKeyNameMapping(KeyName, Alg);
            // Mono's CryptoConfig does not map the AES-256 method URI that Encrypt records.
            CryptoConfig.AddAlgorithm(typeof(RijndaelManaged), EncryptedXml.XmlEncAES256Url);

            // Decrypt the element.
            exml.DecryptDocument();

        }
    }
}
