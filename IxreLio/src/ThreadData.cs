namespace IxreLio
{
    /// <summary>
    /// What FormProgress hands to its background worker.
    /// </summary>
    class ThreadData
    {
        public int m_iProgress;
        public string m_strSrcFile;
        public string m_strDestFile;
        public string m_strKey;
        public string m_strEmail;
        public int m_nType;
    }
}
