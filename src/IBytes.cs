namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// The platform's file reader: a file's bytes, or null when it cannot be read.
    /// </summary>
    public interface IBytes
    {
        byte[] ReadAllBytes(string path);
    }
}
