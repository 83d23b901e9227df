// Stand-in for the MiniJSON plug-in: hands on to System.Text.Json.
namespace MiniJSON
{
    public static class Json { }
}
