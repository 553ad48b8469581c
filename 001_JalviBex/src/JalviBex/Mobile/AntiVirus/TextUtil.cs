/*
 * String helpers: random alphanumeric text, and a reversible character-by-character XOR against a
 * fixed key array. Encoding and decoding apply the same XOR, so DecodeText(EncodeText(s)) returns
 * s.
 */
using System;

namespace JalviBex.Mobile.AntiVirus {
   public class TextUtil {
      private static readonly char[] obfuscationKey = "KEY_PLACEHOLDER".ToCharArray();
      private static readonly string alphabet = "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

      /// <summary>
      /// Next() never returns a negative value, so the modulo keeps each index inside the
      /// 62-character alphabet. An outputLength of 0 gives an empty string, and a negative one
      /// throws when the array is created.
      /// </summary>
      public static string GenerateRandomText(int outputLength) {
         char[] target = new char[outputLength];
         int sourceLenth = alphabet.Length;
         Random generator = new Random();
         for (int i = 0; i < outputLength; i++) {
            target[i] = alphabet[generator.Next() % sourceLenth];
         }

         return new string(target);
      }

      /// <summary>
      /// The key repeats by position: character i uses key[i % key length], and the output has the
      /// same length as the input.
      /// </summary>
      public static char[] EncodeText(string sourceText) {
         char[] encryptedText = new char[sourceText.Length];
         int obfuscationStringLength = obfuscationKey.Length;

         for (int i = 0; i < sourceText.Length; i++) {
            encryptedText[i] = (char)(sourceText[i] ^ obfuscationKey[i % obfuscationStringLength]);
         }
         return encryptedText;
      }

      public static string DecodeText(char[] sourceText) {
         int textLength = sourceText.Length;
         char[] decryptedText = new char[textLength];
         int obfuscationStringLength = obfuscationKey.Length;

         for (int i = 0; i < textLength; i++) {
            decryptedText[i] = (char)(sourceText[i] ^ obfuscationKey[i % obfuscationStringLength]);
         }
         return new string(decryptedText);
      }

      private TextUtil() {
      }
   }
}
