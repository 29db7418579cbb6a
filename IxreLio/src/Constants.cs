namespace IxreLio
{
    class Constants
    {
        /// <summary>
        /// Written at the head of a secured file; restoring skips it with ReadBytes(5), so it must
        /// stay 5 bytes in UTF-8.
        /// </summary>
        public const string PELNEREN_SECURED_SIGN = "QSECF";

        /// <summary>
        /// The program's folder under the user's application data.
        /// </summary>
        public const string APP_NAME = "Quatefen";
    }
}
