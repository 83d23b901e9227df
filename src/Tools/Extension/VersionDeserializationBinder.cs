using System;
using System.Reflection;
using System.Runtime.Serialization;


/// <summary>
/// Resolves every type name in the executing assembly, whatever assembly name the stream carries.
/// Returns null when either name is empty.
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder
{
	public override Type BindToType(string assemblyName, string typeName)
	{
        Type typeToDeserialize = null;
        if (!String.IsNullOrEmpty(assemblyName) && !String.IsNullOrEmpty(typeName))
        {
            // For each assemblyName/typeName that you want to deserialize to
            // a different type, set typeToDeserialize to the desired type.
            String executingAssemblyName = Assembly.GetExecutingAssembly().FullName;
            
            // The following line of code returns the type.
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}",
                typeName, executingAssemblyName));
        }

        return typeToDeserialize;
    }
}
