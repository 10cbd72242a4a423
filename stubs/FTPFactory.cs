// Stand-in for the outside FTP client class that a destination holds. That code can't be had
// here, and nothing in this program calls a member of it, so it has none.
namespace BogUp
{
    class FTPFactory
    {
    }
}
