namespace Ozeki.Media.Codec.Speex.Implementation
{
    /// <summary>
    /// Codebook search performs table lookup for vector quantification.
    /// <para>
    /// The CodebookSearch class is used to perform codebook.
    /// vector quantization during encoding and decoding. Vectors are dynamically
    /// generated.
    /// </para>
    /// </summary>
    internal abstract class CodebookSearch
    {
        /// <summary>
        /// Quantify the target vector into bits.
        /// </summary>
        /// <param name="target">Input target vector.</param>
        /// <param name="ak">Decoded LSP coefficients.</param>
        /// <param name="awk1">Weighted LSP coefficients.</param>
        /// <param name="awk2">Inversely LSP coefficients.</param>
        /// <param name="p">Quntified LSP coefficients.</param>
        /// <param name="nsf">Number of samples in current frame.</param>
        /// <param name="exc">Decoded excitation for computation.</param>
        /// <param name="es">Position of the target and excitation vectors.</param>
        /// <param name="r">Weighted excitation.</param>
        /// <param name="bits">Bits container.</param>
        /// <param name="complexity">Complexity setting during encoding.</param>
        public abstract void Quantify(float[] target, float[] ak, float[] awk1,
            float[] awk2, int p, int nsf, float[] exc,
            int es, float[] r, Bits bits, int complexity);

        /// <summary>
        /// Un-quantify from bits into exc.
        /// </summary>
        /// <param name="exc">Computed excitation.</param>
        /// <param name="es">Position where current frame starts.</param>
        /// <param name="nsf">Number of samples in current frame.</param>
        /// <param name="bits">Bits container.</param>
        public abstract void Unquantify(float[] exc, int es, int nsf, Bits bits);

        /// <summary>
        /// Class constructor.
        /// </summary>
        protected CodebookSearch()
        {

        }
    }
}
