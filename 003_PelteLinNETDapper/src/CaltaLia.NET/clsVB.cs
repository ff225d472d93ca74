namespace CaltaLia.NET
{
    /// <summary>
    /// VB6 functions used by ported code.
    /// </summary>
    public static class clsVB
    {
        /// <summary>
        /// Casts to one UTF-16 char. Codes above 65535 keep only their low 16 bits.
        /// </summary>
        public static string Chr(int charCode)
        {
            return ((char)charCode).ToString();
        }
    }
}
