// Stand-in for SupremaServer.SupremaServer, the Suprema SDK server object that the Suprema
// terminals of the terminal library share their connections through. It is not available here;
// the folder devices need no server, so it holds nothing.
namespace SupremaServer
{
    public class SupremaServer
    {
    }
}
