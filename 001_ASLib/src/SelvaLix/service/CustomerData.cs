namespace SelvaLix.service
{
    /// <summary>
    /// How the customer info of a project is kept (WebProject.CustomerInfoMapping, tblProject.CustomerInfoMapping, default 1).
    /// </summary>
    public class CustomerData
    {
        public enum eCustomerDataMapping
        {
            KEEPLAST = 1,       // "last": overwrite with the values coming in
            ALWAYS = 2,         // "always": always insert new customer info
            KEEPFIRST = 3       // "first": keep the first customer info
        }
    }
}
