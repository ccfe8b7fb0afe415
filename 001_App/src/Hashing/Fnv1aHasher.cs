/*
 * Computes the 32-bit FNV-1a hash of a string's chars, returning 0 for null.
 */
namespace Hashing
{
    internal sealed class Fnv1aHasher
    {
        internal static uint ComputeFnv1aHash(string text)
        {
            uint result = 0;
            if (text != null)
            {
                result = 2166136261U;
                for (int i = 0; i < text.Length; i++)
                {
                    // XOR comes before multiply, and uint arithmetic wraps.
                    result = (text[i] ^ result) * 16777619U;
                }
            }
            return result;
        }
    }
}
