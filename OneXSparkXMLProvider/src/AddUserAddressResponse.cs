namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers the adding of a user address.
    /// </summary>
    public class AddUserAddressResponse : BaseResponse
    {
    }
}
