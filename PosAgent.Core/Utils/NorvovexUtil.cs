using System.Security.Cryptography;
using System.Text;

namespace PosAgent.Core.Utils;

/// <summary>
/// AES-256-GCM 암호화/복호화 유틸리티.
/// 바이트 레이아웃: [12바이트 IV][암호문][16바이트 인증 태그], 전체 Base64 인코딩.
/// </summary>
public static class NorvovexUtil
{
    private const int IvSizeInBytes = 12;
    private const int TagSizeInBytes = 16;
    private const int AesKeySizeInBytes = 32;

    /// <summary>기본 키로 암호화한다.</summary>
    public static string Encrypt(string plainText)
        => Encrypt(plainText, aesKeyString: "REPLACE_WITH_AES_KEY_SOURCE_OF_AT_LEAST_32_BYTES");

    /// <summary>기본 키로 복호화한다.</summary>
    public static string Decrypt(string encryptedTextBase64)
        => Decrypt(encryptedTextBase64, aesKeyString: "REPLACE_WITH_AES_KEY_SOURCE_OF_AT_LEAST_32_BYTES");

    /// <param name="plainText">암호화 대상 평문.</param>
    /// <param name="aesKeyString">키 원본 문자열. UTF-8 인코딩 후 앞쪽 32바이트를 사용.</param>
    /// <exception cref="ArgumentException">키 원본 문자열이 32바이트보다 짧으면.</exception>
    public static string Encrypt(string plainText, string aesKeyString)
    {
        var keySourceBytes = Encoding.UTF8.GetBytes(aesKeyString);
        if (keySourceBytes.Length < AesKeySizeInBytes)
            throw new ArgumentException(
                $"AES 키 소스 문자열은 UTF-8 인코딩 후 최소 {AesKeySizeInBytes}바이트 이상이어야 합니다.",
                nameof(aesKeyString));

        var keyBytes = new byte[AesKeySizeInBytes];
        Buffer.BlockCopy(keySourceBytes, 0, keyBytes, 0, AesKeySizeInBytes);

        var iv = new byte[IvSizeInBytes];
        RandomNumberGenerator.Fill(iv);

        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
        var cipherBytes = new byte[plainBytes.Length];
        var tagBytes = new byte[TagSizeInBytes];

        using (var aesGcm = new AesGcm(keyBytes))
        {
            aesGcm.Encrypt(iv, plainBytes, cipherBytes, tagBytes);
        }

        // IV(12) + 암호화 데이터 + 태그(16) 순서로 합치기
        var resultBytes = new byte[IvSizeInBytes + cipherBytes.Length + TagSizeInBytes];
        Buffer.BlockCopy(iv, 0, resultBytes, 0, IvSizeInBytes);
        Buffer.BlockCopy(cipherBytes, 0, resultBytes, IvSizeInBytes, cipherBytes.Length);
        Buffer.BlockCopy(tagBytes, 0, resultBytes, IvSizeInBytes + cipherBytes.Length, TagSizeInBytes);

        return Convert.ToBase64String(resultBytes);
    }

    /// <param name="encryptedTextBase64">Base64 인코딩된 암호화 문자열(IV+암호화 데이터+태그).</param>
    /// <param name="aesKeyString">키 원본 문자열. UTF-8 인코딩 후 앞쪽 32바이트를 사용.</param>
    /// <exception cref="ArgumentException">키 원본 문자열이 32바이트보다 짧으면.</exception>
    public static string Decrypt(string encryptedTextBase64, string aesKeyString)
    {
        var keySourceBytes = Encoding.UTF8.GetBytes(aesKeyString);
        if (keySourceBytes.Length < AesKeySizeInBytes)
            throw new ArgumentException(
                $"AES 키 소스 문자열은 UTF-8 인코딩 후 최소 {AesKeySizeInBytes}바이트 이상이어야 합니다.",
                nameof(aesKeyString));

        var keyBytes = new byte[AesKeySizeInBytes];
        Buffer.BlockCopy(keySourceBytes, 0, keyBytes, 0, AesKeySizeInBytes);

        var combinedBytes = Convert.FromBase64String(encryptedTextBase64);

        // IV(12) + 암호화 데이터 + 태그(16) 구조에서 분해
        var iv = new byte[IvSizeInBytes];
        Buffer.BlockCopy(combinedBytes, 0, iv, 0, IvSizeInBytes);

        var tagBytes = new byte[TagSizeInBytes];
        Buffer.BlockCopy(combinedBytes, combinedBytes.Length - TagSizeInBytes, tagBytes, 0, TagSizeInBytes);

        var cipherBytes = new byte[combinedBytes.Length - IvSizeInBytes - TagSizeInBytes];
        Buffer.BlockCopy(combinedBytes, IvSizeInBytes, cipherBytes, 0, cipherBytes.Length);

        var plainBytes = new byte[cipherBytes.Length];
        using (var aesGcm = new AesGcm(keyBytes))
        {
            aesGcm.Decrypt(iv, cipherBytes, tagBytes, plainBytes);
        }

        return Encoding.UTF8.GetString(plainBytes);
    }
}
