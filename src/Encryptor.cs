/*
 * Defines a string encryption contract with two implementations: one returns its input unchanged,
 * and the other encrypts UTF-8 text with Rijndael using a fixed key, ECB mode and PKCS7 padding,
 * then Base64-encodes the result. Decrypt reverses these steps in the opposite order, so only
 * strings produced by Encrypt with the same key can be read back.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

public interface Encryptor
{
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}

public class PassThroughtEncryptor : Encryptor
{
    
    public string Encrypt(string plainText)
    {
        return plainText;
    }

    public string Decrypt(string cipherText)
    {
        return cipherText;
    }
}

public class EncryptorImpl : Encryptor
{
    /// <summary>
    /// Both directions use this key, and Rijndael accepts it only if its byte length is a valid key
    /// size.
    /// </summary>
    byte[] keyArray = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_32_BYTES_LONG___");

    public string Encrypt(string toEncrypt)
    {
        byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

        using RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        using ICryptoTransform cTransform = rDel.CreateEncryptor();
        // PKCS7 always pads to whole blocks, so even an empty string produces one full block.
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        return System.Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }




    public string Decrypt(string toDecrypt)
    {
        // Input that is not valid Base64 throws a FormatException before any decryption happens.
        byte[] toDecryptArray = System.Convert.FromBase64String(toDecrypt);

        using RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        using ICryptoTransform cTransform = rDel.CreateDecryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
        return Encoding.UTF8.GetString(resultArray);
    }
}
