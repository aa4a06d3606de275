namespace DradeRia
{
    /// <summary>
    /// One font file offered by the update host: the font's name, the file's address and its MD5.
    /// </summary>
    internal class FontInformation
    {
        public string hash;
        public string name;
        public string url;
    }
}
