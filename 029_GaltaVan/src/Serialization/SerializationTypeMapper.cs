using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace GaltaVan.Serialization
{
    /// <summary>
    /// Maps types to element names in both directions; the registry is shared process-wide and
    /// guarded by m_syncRoot.
    /// </summary>
    public static class SerializationTypeMapper
    {
        private static List<RegisteredSerializationType> m_registeredTypes = new List<RegisteredSerializationType>();
        private static object m_syncRoot = new object();
        private const string SerializerContractName = "Microsoft.Xml.Serialization.GeneratedAssembly.XmlSerializerContract";

        /// <summary>
        /// Cached on the first call and replaced when a requested type is not known to the
        /// cached contract, such as a type from another assembly.
        /// </summary>
        private static XmlSerializerImplementation m_serializerImplementation;

        /// <summary>
        /// Registers the specified serialization type.
        /// </summary>
        /// <param name="type">The type to register.</param>
        /// <param name="serializationName">The name to use for the serialization type wrapper element.</param>
        public static void RegisterSerializationType( Type type, string serializationName )
        {
            // A lookup is linear in the number of registered types.
            lock( m_syncRoot )
            {
                foreach( var registeredType in m_registeredTypes )
                {
                    // Registering the same type again with the same name is allowed and has no
                    // effect.
                    if( registeredType.m_type.Equals( type ) )
                    {
                        if( registeredType.m_serializationName != serializationName )
                            throw new InvalidOperationException( "Type already registered under another name" );

                        // Type already registered
                        return;
                    }
                }

                // Two different types may still share one name; GetSerializationType then returns
                // the one registered first.
                m_registeredTypes.Add( new RegisteredSerializationType( type, serializationName ) );
            }
        }

        /// <summary>
        /// Registers the specified serialization type.
        /// </summary>
        /// <param name="type">The type to register.</param>
        public static void RegisterSerializationType( Type type )
        {
            string name = ExtractSerializationNameFromType( type );

            RegisterSerializationType( type, name );
        }

        /// <summary>
        /// Falls back to the simple type name, without namespace, when the type has no
        /// SerializationNameAttribute.
        /// </summary>
        private static string ExtractSerializationNameFromType( Type type )
        {
            var attributes = type.GetCustomAttributes( typeof( SerializationNameAttribute ), false );

            if( attributes.Length == 1 )
            {
                var serializationNameAttribute = attributes[0] as SerializationNameAttribute;
                if( serializationNameAttribute != null )
                    return serializationNameAttribute.SerializationName;
            }

            return type.Name;
        }

        /// <summary>
        /// Gets the serialization name for the type of the specified object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>The name of the XML element the serialized object should be placed in.</returns>
        public static string GetSerializationName( object obj )
        {
            if( obj == null )
                throw new ArgumentNullException( "obj" );

            return GetSerializationName( obj.GetType() );
        }

        /// <summary>
        /// Gets the serialization name for the specified type.
        /// </summary>
        /// <param name="type">The type to resolve serialization name for</param>
        /// <returns>The name of the XML element the serialized object should be placed in.</returns>
        /// <remarks>The serialization name is the name of the XML element the serialized object
        /// should be placed in. By default this will typically match the type name (without
        /// assembly or namespace), but this can be overridden using a <see cref="SerializationNameAttribute"/> on the type,
        /// or explicitly when registering the type in the serialization name registry using
        /// <see cref="RegisterSerializationType(Type, string)"/>.</remarks>
        public static string GetSerializationName( Type type )
        {
            if( type == null )
                throw new ArgumentNullException( "type" );

            // The lock is re-entered by the nested RegisterSerializationType call, which works
            // because Monitor locks are reentrant.
            lock( m_syncRoot )
            {
                foreach( var registeredType in m_registeredTypes )
                {
                    if( registeredType.m_type.Equals( type ) )
                        return registeredType.m_serializationName;
                }

                // Unknown types are registered on first lookup, so ReadObject can later resolve
                // the name they were written under.
                string serializationName = ExtractSerializationNameFromType( type );

                RegisterSerializationType( type, serializationName );
                return serializationName;
            }
        }

        /// <summary>
        /// Gets the serialization type that matches the specified serialization name. The type should have been
        /// previously registered in the serialization name registry using <see cref="RegisterSerializationType(Type, string)"/>.
        /// </summary>
        /// <param name="serializationName">The serialization name of the type.</param>
        /// <returns>The type associated with the specified type name.</returns>
        public static Type GetSerializationType( string serializationName )
        {
            lock( m_syncRoot )
            {
                foreach( var registeredType in m_registeredTypes )
                {
                    if( registeredType.m_serializationName == serializationName )
                        return registeredType.m_type;
                }

                // Null signals an unregistered name; ReadObject turns this into an XmlException.
                return null;
            }
        }

        public static object DeserializeStream( Stream s, Type type )
        {
            var serializer = GetXmlSerializer( type );
            return serializer.Deserialize( s );
        }

        public static void XmlSerialize( Stream s, object data )
        {
            XmlSerializer xmlSerializer = GetXmlSerializer( data );
            xmlSerializer.Serialize( s, data );
        }

        public static XmlSerializer GetXmlSerializer( Type type )
        {
            // The check and assignment run outside any lock, so concurrent first calls may each
            // build an implementation.
            var implementation = m_serializerImplementation;
            if( implementation == null || !implementation.CanSerialize( type ) )
            {
                var assembly = type.Assembly;

                // First try embedded serializer
                var contractType = assembly.GetType( SerializerContractName );

                if( contractType == null )
                {
                    var assemblyName = assembly.GetName( true );
                    assemblyName.Name = assemblyName.Name + ".XmlSerializers";
                    // Assembly.Load throws when the companion assembly cannot be found, rather
                    // than returning null.
                    var pregeneratedAssembly = Assembly.Load( assemblyName );

                    if( pregeneratedAssembly != null )
                        contractType = pregeneratedAssembly.GetType( SerializerContractName );
                }

                if( contractType == null )
                    throw new ArgumentException( "No pregenerated XML serializer could be found for type" + type, "type" );

                implementation = (XmlSerializerImplementation)contractType.GetConstructor( Type.EmptyTypes ).Invoke( null );
                m_serializerImplementation = implementation;
            }

            if( implementation != null )
            {
                // The generated contract only knows the types it was generated for; other types
                // come back as null.
                var result = implementation.GetSerializer( type );
                if( result != null )
                    return result;
            }

            throw new ArgumentException( "No serializer could be be found for type" + type, "type" );
        }

        public static XmlSerializer GetXmlSerializer( object data )
        {
            if( data == null )
                throw new ArgumentNullException( "data" );

            return GetXmlSerializer( data.GetType() );
        }

        /// <summary>
        /// Pairs a type with its element name; kept as a list entry rather than a dictionary so
        /// both directions can be searched.
        /// </summary>
        private struct RegisteredSerializationType
        {
            internal RegisteredSerializationType( Type type, string serizaliationName )
            {
                m_type = type;
                m_serializationName = serizaliationName;
            }

            internal Type m_type;
            internal string m_serializationName;
        }
    }
}
