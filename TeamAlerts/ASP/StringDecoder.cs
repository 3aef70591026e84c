namespace ASP
{
    /// <summary>
    /// Decoder of the compiled pages' strings: it returns its argument as it is.
    /// </summary>
    internal class StringDecoder
    {
        public static readonly StringDecoder Default = new StringDecoder();

        public string Decode(string value)
        {
            return value;
        }
    }
}
