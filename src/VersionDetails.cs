namespace dorsario._1
{
    /// <summary>
    /// Body of the version check request (MainPage.VersionUpdate); it carries no fields.
    /// </summary>
    public class VersionDetails
    {
    }
}
