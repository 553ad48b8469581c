/*
 * Declares the CryptoAPI functions from coredll.dll as P/Invoke imports, with the constants
 * FileCipher and LegacyFileCipher use. The call order is: acquire a context, create an MD5 hash,
 * hash the password, derive an RC2 key, then encrypt or decrypt in chunks. After that the key and
 * hash are destroyed and the context released. Handles are passed as uint.
 */
namespace Crypto
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>CryptoAPI imports and constants.</summary>
  public class CryptoApi
  {
    public const int ProvRsaFull = 1;

    // Acquire Context Flags (wincrypt.h)
    public const uint VerifyContextFlag = 0xF0000000;
    public const uint NewKeysetFlag = 0x00000008; 
    public const uint KeyExchangeFlag = 0x00000010;
    public const uint HashFlag = 0x00000020;
    public const uint SignatureFlag = 0x00000040;

    // Algorithm Identifier Flags (wincrypt.h)
    private const uint AlgClassHash = 0x00008000;
    private const uint AlgClassDataEncrypt = 0x00006000;
    private const uint AlgTypeAny = 0x00000000;
    private const uint AlgTypeBlock = 0x00000600;
    private const uint AlgSidMd5 = 3;
    private const uint AlgSidRc2 = 2;

    /// <summary>
    /// 0x8000 | 0 | 3 = 0x8003.
    /// </summary>
    public const uint Md5Algorithm = AlgClassHash | AlgTypeAny | AlgSidMd5;
    /// <summary>
    /// 0x6000 | 0x600 | 2 = 0x6602.
    /// </summary>
    public const uint Rc2Algorithm = AlgClassDataEncrypt | AlgTypeBlock | AlgSidRc2;

    //
    // Obtains the per-user container.
    //
    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptAcquireContext(out uint hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);


    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptCreateHash(uint hProv, uint Algid, uint hKey, uint dwFlags, out uint phHash);

    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptHashData(uint hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptDeriveKey(uint hProv, uint Algid, uint hBaseData, uint dwFlags, out uint  phKey);

    /// <summary>
    /// dwBufLen is the buffer capacity, which can exceed the data length. The final call may grow
    /// the data by padding, which is why callers pass a 1008-byte buffer for 1000-byte chunks.
    /// </summary>
    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptEncrypt(uint hKey, uint hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pcbDataLen, uint dwBufLen);

    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptDecrypt(uint hKey, uint hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pcbDataLen);

    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptDestroyKey(uint hKey);

    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptDestroyHash(uint hHash);


    [DllImport("coredll.dll", SetLastError=true)]
    public static extern bool CryptReleaseContext(uint hProv, uint dwFlags);

    private CryptoApi()
    {
    }
  }
}
