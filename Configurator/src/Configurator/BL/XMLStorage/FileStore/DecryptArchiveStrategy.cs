/*
 * Decrypts a file and hands the plain stream to the wrapped store, which picks out the requested
 * part. The file holds, in order, the AES IV, a 16-bit key length, that many bytes of
 * RSA-encrypted AES key, and then the AES-CBC ciphertext, all read from one FileStream. The RSA
 * private key comes from a PEM, which is encrypted with passPhrase when one is given.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Configurator.BL.XMLStorage.FileStore;

public class DecryptArchiveStrategy : DecoratorStrategy
{
    private readonly string privatePem;
    private readonly string passPhrase;

    public DecryptArchiveStrategy(FileStoreBase store, string privPem, string passPhrase) : base(store)
    {
        privatePem = privPem;
        this.passPhrase = passPhrase;
    }

    public override Stream GetXmlFileStreamByName(string filePath, string extension)
    {
        var file = DeCript(filePath);
        // Uses the name up to the first dot, as the wrapped store expects. A failed decryption
        // passes null on.
        var fileName = Path.GetFileName(filePath).Split('.')[0];
        return GetXmlFileStreamByStream(file, fileName, extension);
    }
    
    public override Stream GetXmlFileStreamByStream(Stream stream, string fileName, string extension)
    {
        return fileStore.GetXmlFileStreamByStream(stream, fileName, extension);
    }

    private MemoryStream DeCript(string filePath)
    {
        try
        {
            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            using var aes = Aes.Create();
            if(aes == null)
                throw new Exception();
            aes.Mode = CipherMode.CBC;
            // This must come before GetAesKey, because the IV is the first aes.IV.Length bytes of
            // the file, 16 for AES.
            var IV = ReadBytes(fileStream, aes.IV.Length);
            var key = GetAesKey(fileStream);
            var transform = aes.CreateDecryptor(key, IV);
            using var cryptoStream = new CryptoStream(fileStream, transform, CryptoStreamMode.Read);
            var file = new MemoryStream();
            cryptoStream.CopyTo(file);
            file.Position = 0;
            return file;
        }
        catch (Exception e)
        {
            // Any failure, including a wrong key or passphrase, is printed and gives null.
            Console.Write("DeCript: ");
            Console.WriteLine(e.Message);
            return null;
        }
    }

    private byte[] GetAesKey(FileStream fileStream)
    {
        // The length is read with BitConverter, so it is in the machine's byte order.
        short keyLength = BitConverter.ToInt16(ReadBytes(fileStream, 2));
        byte[] key = ReadBytes(fileStream, keyLength);
        using (RSA rsa = RSA.Create(2048))
        {
            if (!string.IsNullOrEmpty(passPhrase))
            {
                rsa.ImportFromEncryptedPem(privatePem.ToCharArray(), passPhrase.ToCharArray());
            }
            else
            {
                rsa.ImportFromPem(privatePem.ToCharArray());
            }
            // Only the first 32 bytes of the RSA-decrypted block become the AES key.
            return rsa.Decrypt(key, RSAEncryptionPadding.Pkcs1).Take(32).ToArray();
        }
    }

    private byte[] ReadBytes(FileStream fileStream, int count)
    {
        byte[] bytes = new byte[count];
        int left = count;
        int i = 0;
        // Read may return fewer bytes than asked, hence the loop. At end of file it stops, and the
        // rest of the array stays zero.
        while (left > 0)
        {
            int read = fileStream.Read(bytes, i, left);
            if (read == 0)
                break;
            i += read;
            left -= read;
        }
        return bytes;
    }
}
