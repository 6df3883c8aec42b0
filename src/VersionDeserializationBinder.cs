/*
 * Binary deserialization binder that resolves each serialized type name in the executing assembly,
 * whatever assembly name the stream recorded.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

sealed public class VersionDeserializationBinder : SerializationBinder 
{ 
    public override Type BindToType(string assemblyName, string typeName)
    { 
        // An empty assembly name or type name yields null.
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        { 
            Type typeToDeserialize = null;
           
            // The assembly name from the stream is replaced, so only the type name decides the
            // match; Type.GetType returns null when no such type exists.
            assemblyName = Assembly.GetExecutingAssembly().FullName;
          
            // Get the type using the typeName and assemblyName
            typeToDeserialize = Type.GetType(string.Format("{0}, {1}", 
                typeName, assemblyName));
          
            return typeToDeserialize;
        }
        return null;
    }
}
