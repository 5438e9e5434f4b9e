/*
 * Encrypts a save-shaped JSON string with EncryptorImpl, then checks that the cipher differs from
 * the text and decrypts back to it exactly.
 */
using Xunit;

public class SaveEncryptionTests
{
    [Fact]
    public void SaveTextSurvivesEncryptionAndBack()
    {
        var encryptor = new EncryptorImpl();
        string save = "{\"PlayerId\":\"abc\",\"Money\":\"1.5E+3\"}";
        string cipher = encryptor.Encrypt(save);
        Assert.NotEqual(save, cipher);
        Assert.Equal(save, encryptor.Decrypt(cipher));
    }
}
