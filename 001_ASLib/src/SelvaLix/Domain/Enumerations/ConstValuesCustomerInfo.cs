namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// How customer info sent by a client is stored.
    /// Same numbers as the project's CustomerInfoMapping (CustomerData.eCustomerDataMapping).
    /// </summary>
    public static class ConstValuesCustomerInfo
    {
        public const int OVERWRITE_IF_NOT_NULL = 1;     // = KEEPLAST
        public const int ALWAYS_INSERT_NEW = 2;         // = ALWAYS
    }
}
