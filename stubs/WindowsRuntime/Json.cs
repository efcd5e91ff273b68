// Stand-in for Windows.Data.Json: the ink files import the namespace but call nothing in it, so it
// holds no public type.
namespace Windows.Data.Json
{
  internal static class JsonNamespace
  {
  }
}
