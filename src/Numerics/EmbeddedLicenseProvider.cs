/*
 * Supplies licenses for the .NET component licensing model from a process-wide cache of
 * AccessRights keyed by type. At design time it takes the cached rights, runs Check when they
 * carry no key, and saves either a computed signature or the key into the license context. At run
 * time it uses the key the context saved, or else searches the ".licenses" manifest resources of
 * registered assemblies for a key stored under the type's assembly-qualified name. Rights must be
 * put in with SetLicense, and assemblies with RegisterAssembly, before GetLicense runs. Every
 * exception in GetLicense ends in a null license rather than escaping.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
namespace Numerics {
    /// <summary>
    /// The license returned by the license provider.
    /// </summary>
    [ComVisible(false)]
    internal sealed class RuntimeLicense : License {
        /// <summary>
        /// This is the same object held in the provider's cache, so LicenseKey reads the shared key
        /// and Dispose releases that shared instance, not a copy.
        /// </summary>
        private AccessRights rights; // actual data
        /// <summary>
        /// Wraps the given license data.
        /// </summary>
        public RuntimeLicense(AccessRights rights) {
            this.rights = rights;
        }
        /// <summary>
        /// Returns our license key
        /// </summary>
        public override string LicenseKey {
            get {
                return rights.LicenseKey;
            }
        }
        /// <summary>
        /// Releases the underlying license data.
        /// </summary>
        public override void Dispose() {
            rights.Release();
        }
        /// <summary>
        /// Returns the underlying license data - read only.
        /// </summary>
        public AccessRights Info {
            get {
                return rights;
            }
        }
    }
    [ComVisible(false)]
    internal sealed class EmbeddedLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Use our own cache to hold licenses
        /// </summary>
        internal static Hashtable LicensesByType = new Hashtable();
        /// <summary>
        /// An arraylist of assemblies to be processed for license information
        /// </summary>
        internal static ArrayList Assemblies = new ArrayList();

        public EmbeddedLicenseProvider() {

        }

        /// <summary>
        /// Duplicates are not filtered, so an assembly added twice is scanned twice.
        /// </summary>
        public static void RegisterAssembly(Assembly assembly) {
            Assemblies.Add(assembly);
        }
        /// <summary>
        /// MANDATORY: Use this statement to add an initialized license into the license cache.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="rights"></param>
        public static void SetLicense(Type type, AccessRights rights) {
            // Replaces any earlier entry for the same type.
            LicensesByType[type] = rights;
        }
        /// <summary>
        /// Returns the license for the specified type
        /// </summary>
        /// <param name="type"></param>
        public static AccessRights FindLicense(Type type) {
            // Gives null when nothing is cached for the type or the entry is not an AccessRights.
            return LicensesByType[type] as AccessRights;
        }
        /// <summary>
        /// Overidden member that checks a license for a specific context.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
            try {
                AccessRights rights = null;
                rights = LicensesByType[type] as AccessRights;


                if (context.UsageMode == LicenseUsageMode.Designtime) {
                    if (rights == null) { // return no active license if there is no key cached
                        return null;
                    }

                    // Only rights without a key are checked here; rights that already carry one
                    // are used as they are.
                    if (String.IsNullOrEmpty(rights.LicenseKey)) { // checked for null or empty states
                        rights.Check();
                    }

                    // Signed rights store a computed signature in the context instead of the raw
                    // key.
                    string key = rights.IsSigned ? rights.ComputeSignature() : rights.LicenseKey;
                    context.SetSavedLicenseKey(type, key);
                    return new RuntimeLicense(rights);

                }

                // Run-time path: a key saved into the context at design time takes precedence, and
                // resources are searched only when none was saved.
                string savedKey = context.GetSavedLicenseKey(type, null);


                if (!String.IsNullOrEmpty(savedKey)) { // if the designtime cached license is empty
                    rights.LicenseKey = savedKey; // use the license key from the context
                } else {
                    //otherwise look for a cached registration
                    foreach (Assembly assembly in Assemblies) {
                        foreach (string resourceName in assembly.GetManifestResourceNames()) {
                            // The suffix match ignores case, so ".LICENSES" also qualifies.
                            if (resourceName.ToLower().EndsWith(".licenses")) {
                                Stream stream = assembly.GetManifestResourceStream(resourceName);
                                if (stream != null) {
                                    IFormatter formatter = new BinaryFormatter();
                                    formatter.Binder = new LicenseResourceBinder();
                                    object[] data = formatter.Deserialize(stream) as object[];
                                    stream.Close();
                                    if (data != null) {
                                        // The second element of the deserialized array must be a
                                        // Hashtable mapping assembly-qualified type names to keys.
                                        // The loops never stop early, so a match in a later
                                        // resource or assembly overwrites an earlier one.
                                        Hashtable keys = (Hashtable)data[1];
                                        savedKey = keys[type.AssemblyQualifiedName] as string;
                                        if (!String.IsNullOrEmpty(savedKey)) {
                                            rights.LicenseKey = savedKey;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A license is returned even when no key was found, as long as rights were cached.
                return new RuntimeLicense(rights);

            }
            catch {
            }
            // Reached after any exception, including a failed cast or a binder rejection.
            return null;
        }

        /// <summary>
        /// Restricts the embedded license resources to the types they are made of.
        /// </summary>
        private sealed class LicenseResourceBinder : SerializationBinder
        {
            /// <summary>
            /// Only the type name is compared and assemblyName is ignored. Anything other than
            /// object[], Hashtable or string throws SerializationException, which GetLicense's
            /// catch turns into a null license.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(object[]).FullName) {
                    return typeof(object[]);
                }
                if (typeName == typeof(Hashtable).FullName) {
                    return typeof(Hashtable);
                }
                if (typeName == typeof(string).FullName) {
                    return typeof(string);
                }
                throw new SerializationException(typeName);
            }
        }
    }

}
