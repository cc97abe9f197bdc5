namespace CommonAll.DataWeb
{
    /// <summary>
    /// The data web service object that 001's Service hands to BizCommon.DataWebService.
    /// </summary>
    public class Service
    {
    }
}
