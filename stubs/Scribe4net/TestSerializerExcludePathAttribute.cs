// Stand-in for the Scribe4net test serializer's attribute: it marks a property whose value is a
// machine path, which that serializer leaves out. Nothing in this program reads it.
using System;

namespace Scribe4net
{
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class TestSerializerExcludePathAttribute : Attribute
  {
  }
}
