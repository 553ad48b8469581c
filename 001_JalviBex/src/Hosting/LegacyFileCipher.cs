namespace Hosting
{
  using System;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Text;

  using Crypto;

  /// <summary>Decrypts data with a password-derived RC2 key.</summary>
  public class LegacyFileCipher
  {
    /// <summary>
    /// Ciphertext is read in 1000-byte chunks, a multiple of the 8-byte RC2 block, so every
    /// non-final chunk holds whole blocks.
    /// </summary>
    const int BUFFER_SIZE = 1000;
    const int CIPHERBLOCK_SIZE = 1008;

    /// <summary>
    /// Unlike EncryptStream, this does not rewind; decryption starts at the current position. The
    /// key derivation must match FileCipher's for data to round-trip.
    /// </summary>
    public static bool DecryptStream(Stream fstrIn, Stream fstrOut, string password)
    {
      // Declare local variables
      uint hProv = 0;
      uint hKDF = 0;
      uint hKey = 0;

      try
      {
        // Acquire a cryptographic service provider 
        if (!CryptoApi.CryptAcquireContext(out hProv, "", "", CryptoApi.ProvRsaFull, 0))
        {
          Marshal.GetLastWin32Error();
          return false;
        }

        // Create a hash object. We'll use hash object as a base data for key derivation
        if (!CryptoApi.CryptCreateHash(hProv, CryptoApi.Md5Algorithm, 0, 0, out hKDF))
        {
          Marshal.GetLastWin32Error();
          return false;
        }

        // Store password in the hash object.
        byte[] pOfsBytes = Encoding.UTF8.GetBytes(password);
        if (!CryptoApi.CryptHashData(hKDF, pOfsBytes, (uint)pOfsBytes.Length, 0))
        {
          Marshal.GetLastWin32Error();
          return false;
        }

        // Derive an RC2 session key from the hash object.
        if (!CryptoApi.CryptDeriveKey(hProv, CryptoApi.Rc2Algorithm, hKDF, 0, out hKey))
        {
          Marshal.GetLastWin32Error();
          return false;
        }

        bool bLast;
        byte[] buffer = new byte[CIPHERBLOCK_SIZE];
        uint size = 0;

        do
        {
          size = (uint) fstrIn.Read(buffer, 0, BUFFER_SIZE);
          // Only an empty input reaches this: it writes nothing and returns true. Otherwise the
          // Position check has already marked the previous chunk last.
          if (size == 0)
            break;

          // A chunk that ends the input is the last one, even when it fills the buffer.
          bLast = size<BUFFER_SIZE || fstrIn.Position == fstrIn.Length;

          // Decrypt data.
          if (!CryptoApi.CryptDecrypt(hKey, 0, bLast, 0, buffer, ref size))
          {
            Marshal.GetLastWin32Error();
            return false;
          }

          // After padding is removed, the final chunk is shorter than its ciphertext.
          fstrOut.Write(buffer, 0, (int) size);
        }
        while(bLast == false);
      }
      catch(Exception)
      {
        return false;
      }
      finally
      {
        // Release provider handle.
        if (hKey != 0)
          CryptoApi.CryptDestroyKey(hKey);

        if (hKDF != 0)
          CryptoApi.CryptDestroyHash(hKDF);

        if (hProv != 0)
          CryptoApi.CryptReleaseContext(hProv, 0);
      }

      return true;
    }

    /// <summary>
    /// asFile is created or truncated before decryption. If decryption fails, the partly written
    /// file remains.
    /// </summary>
    public static bool DecryptFile(string file, string asFile, string password)
    {
      FileStream fstrIn = null;
      FileStream fstrOut = null;

      try
      {
        fstrIn = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
        fstrOut = new FileStream(asFile, FileMode.Create, FileAccess.Write, FileShare.None);

        if (!DecryptStream(fstrIn, fstrOut, password))
          return false;
      }
      catch (Exception)
      {
        return false;
      }
      finally
      {
        if (fstrIn != null) fstrIn.Close();
        if (fstrOut != null) fstrOut.Close();
      }

      return true;
    }


  }
}
