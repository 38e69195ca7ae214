/*
 * Holds one settable message string, given at construction and changeable afterwards.
 */
namespace DesktopIntegration.Adapter
{
    public class AdapterError
    {
        public AdapterError(string message)
        {
            this.Message = message;
        }

        public string Message { get; set; }
    }
}
