// Stand-in for the Azure Mobile Apps client, written for this app: attributes that mark the system
// properties of a model; the serializer maps them to "updatedAt", "version" and "createdAt".
using System;

namespace Microsoft.WindowsAzure.MobileServices
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UpdatedAtAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VersionAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CreatedAtAttribute : Attribute
    {
    }
}
