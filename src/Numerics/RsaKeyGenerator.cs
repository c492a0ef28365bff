/*
 * Generates an RSA key pair using BouncyCastle big integers. SetSource must run before Generate.
 * It keeps RSA generation parameters as they are, or builds them from plain key generation
 * parameters with exponent 65537 and certainty 12. Generate draws two probable primes of about
 * half the strength each and repeats until their product has exactly the requested bit length. It
 * then derives the private exponent and the CRT values.
 */
using System;
using BigNumber = Org.BouncyCastle.Math.BigInteger;
using ModularContext = Org.BouncyCastle.Crypto.Parameters.RsaKeyGenerationParameters;
using IKeyInput = Org.BouncyCastle.Crypto.KeyGenerationParameters;
using GeneratedPair = Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair;
using PairHalfA = Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters;
using PairHalfB = Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters;

namespace Numerics
{
    /// <summary>
    /// Generates RSA key pairs from two random primes.
    /// </summary>
    internal sealed class RsaKeyGenerator
    {
        private const int DefaultCertainty = 12;

        private static readonly BigNumber DefaultPublicExponent = BigNumber.ValueOf(65537L);

        private ModularContext parameters;

        public RsaKeyGenerator()
        {
        }

        internal void SetSource(IKeyInput source)
        {
            ModularContext context = source as ModularContext;
            if (context != null)
            {
                parameters = context;
                return;
            }
            parameters = new ModularContext(DefaultPublicExponent, source.Random, source.Strength, DefaultCertainty);
        }

        internal GeneratedPair Generate()
        {
            BigNumber p, q, n, d, e, pSub1, qSub1, phi;

            // Splits the strength between the primes; 2048 gives 1024 and 1024, while 2047 gives
            // 1024 and 1023.
            int pBitLength = (parameters.Strength + 1) / 2;
            int qBitLength = parameters.Strength - pBitLength;
            e = parameters.PublicExponent;

            do
            {
                p = new BigNumber(pBitLength, 1, parameters.Random);
            }
            // Rejects p when p mod e is 1 or when e shares a factor with p − 1, since either case
            // leaves e without an inverse modulo phi.
            while (p.Mod(e).Equals(BigNumber.One)
                || !p.IsProbablePrime(parameters.Certainty)
                || !e.Gcd(p.Subtract(BigNumber.One)).Equals(BigNumber.One));

            while (true)
            {
                q = new BigNumber(qBitLength, 1, parameters.Random);
                // q must also differ from p, so n is never a square.
                if (q.Equals(p)
                    || q.Mod(e).Equals(BigNumber.One)
                    || !q.IsProbablePrime(parameters.Certainty)
                    || !e.Gcd(q.Subtract(BigNumber.One)).Equals(BigNumber.One))
                {
                    continue;
                }

                n = p.Multiply(q);
                if (n.BitLength == parameters.Strength)
                {
                    break;
                }

                // When the product is a bit short, the larger prime is kept as p and a new q is
                // drawn.
                p = p.Max(q);
            }

            // Swaps through phi as a temporary, so p is the larger prime and qInv is q's inverse
            // modulo p.
            if (p.CompareTo(q) < 0)
            {
                phi = p;
                p = q;
                q = phi;
            }

            pSub1 = p.Subtract(BigNumber.One);
            qSub1 = q.Subtract(BigNumber.One);
            phi = pSub1.Multiply(qSub1);
            d = e.ModInverse(phi);

            BigNumber dP = d.Remainder(pSub1);
            BigNumber dQ = d.Remainder(qSub1);
            BigNumber qInv = q.ModInverse(p);

            // false marks the first half as a public key holding only n and e.
            return new GeneratedPair(new PairHalfA(false, n, e), new PairHalfB(n, e, d, p, q, dP, dQ, qInv));
        }
    }
}
