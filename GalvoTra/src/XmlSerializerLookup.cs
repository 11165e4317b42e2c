/*
 * Caches one XmlSerializer per type name so GenericList can turn XML tags into objects and back. A
 * name is resolved first as given, then prefixed with this class's namespace, so a bare tag such
 * as Tag maps to GalvoTra.Tag.
 */
using System;
using System.Reflection;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace GalvoTra
{
    internal static class XmlSerializerLookup
    {
        private static readonly ConcurrentDictionary<string, XmlSerializer> Serializers = new ConcurrentDictionary<string, XmlSerializer>();

        internal static XmlSerializer GetByTypeName(string typeName)
        {
            if (Serializers.ContainsKey(typeName))
                return Serializers[typeName];

            var type = Type.GetType(typeName);
            if (type == null)
                type = Type.GetType(MethodBase.GetCurrentMethod().DeclaringType?.Namespace + "." + typeName);
            var newSerializer = new XmlSerializer(type);
            Serializers[typeName] = newSerializer;
            return newSerializer;
        }

    }
        
}
