/*
 * Immutable wrapper of a home page address exchanged with the service.
 */
namespace BrowserManagerGUI
{
    class Homepage
    {
        public Homepage(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }
}
