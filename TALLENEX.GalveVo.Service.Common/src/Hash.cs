/*
 * Holds the digest bytes produced by any HashAlgorithm that has a parameterless constructor; the
 * algorithm is chosen through the generic parameter of ComputeHash. The digest can be formatted as
 * Base64 or as dash-separated hex. Null byte, stream or string inputs are hashed as empty input.
 * Separate static helpers return SHA-256, SHA-384 or SHA-512 digests of UTF-8 text directly as hex
 * strings, without creating a Hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TALLENEX.GalveVo.Service.Common
{
    /// <summary>
    /// Thin wrapper around a hashing algorithm.
    /// </summary>
    public class Hash : IEquatable<Hash>
    {
        private readonly byte[] _hashedMessage;

        /// <summary>
        /// Private, so instances come only from ComputeHash, which always supplies a digest array.
        /// </summary>
        private Hash(byte[] hashMessage)
        {
            _hashedMessage = hashMessage;
        }

        public byte[] HashedMessage
        {
            // Returns the internal array itself, so a caller that modifies it changes this Hash
            // and the results of Equals.
            get { return _hashedMessage; }
        }

        /// <summary>
        /// Compute a hash from a given message.
        /// </summary>
        /// <typeparam name="T">The hashing algorithm to use.</typeparam>
        /// <param name="plainMessage">The message to hash.</param>
        /// <returns>A hash of the size required by the specified hashing algortihm.</returns>
        public static Hash ComputeHash<T>(byte[] plainMessage)
            where T : HashAlgorithm, new()
        {
            var algorithm = new T();

            // Hashing a null array gives the digest of zero bytes; with SHA256Managed that is
            // still a 32-byte digest.
            var message = plainMessage ?? new byte[0];

            return new Hash(algorithm.ComputeHash(message));
        }

        /// <summary>
        /// Compute a hash from the contents of the specified stream.
        /// </summary>
        /// <typeparam name="T">The hashing algorithm to use.</typeparam>
        /// <param name="plainMessage">The stream from which to compute the hash.</param>
        /// <returns>A hash of the size required by the specified hashing algortihm.</returns>
        public static Hash ComputeHash<T>(Stream plainMessage)
            where T : HashAlgorithm, new()
        {
            var algorithm = new T();

            // A non-null stream is read from its current position to its end, so the caller must
            // rewind it first when the whole content should be hashed.
            var message = plainMessage ?? Stream.Null;

            return new Hash(algorithm.ComputeHash(message));
        }

        /// <summary>
        /// Compute a hash from a given message.
        /// </summary>
        /// <typeparam name="T">The hashing algorithm to use.</typeparam>
        /// <param name="plainMessage">The message to hash.</param>
        /// <returns>A hash of the size required by the specified hashing algortihm.</returns>
        public static Hash ComputeHash<T>(string plainMessage)
            where T : HashAlgorithm, new()
        {
            var algorithm = new T();
            var encoder = new UTF8Encoding();

            var message = plainMessage ?? "";

            return new Hash(algorithm.ComputeHash(encoder.GetBytes(message)));
        }

        public static string Sha256Encrypt(string phrase)
        {
            var encoder = new UTF8Encoding();
            var sha256 = new SHA256Managed();
            var hashedDataBytes = sha256.ComputeHash(encoder.GetBytes(phrase));
            // BitConverter.ToString gives uppercase hex pairs joined by dashes, so bytes 0x0A and
            // 0xFF become "0A-FF" and a SHA-256 digest gives 95 characters. A null phrase throws
            // ArgumentNullException, unlike ComputeHash.
            return BitConverter.ToString(hashedDataBytes);
        }

        public static string Sha384Encrypt(string phrase)
        {
            var encoder = new UTF8Encoding();
            var sha384 = new SHA384Managed();
            var hashedDataBytes = sha384.ComputeHash(encoder.GetBytes(phrase));
            return BitConverter.ToString(hashedDataBytes);
        }

        public static string Sha512Encrypt(string phrase)
        {
            var encoder = new UTF8Encoding();
            var sha512 = new SHA512Managed();
            var hashedDataBytes = sha512.ComputeHash(encoder.GetBytes(phrase));
            return BitConverter.ToString(hashedDataBytes);
        }

        public string ToBase64String()
        {
            return Convert.ToBase64String(_hashedMessage);
        }

        public override string ToString()
        {
            return BitConverter.ToString(_hashedMessage);
        }

        #region IEquatable<Hash>

        /// <summary>
        /// Compares the digest bytes in order, so two hashes are equal only when they have the same
        /// length and the same content.
        /// </summary>
        public bool Equals(Hash other)
        {
            return _hashedMessage.SequenceEqual(other._hashedMessage);
        }

        #endregion
    }
}
