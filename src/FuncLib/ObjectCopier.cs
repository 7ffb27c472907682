/*
 * Deep-copies an object by binary-serializing it into a memory stream and deserializing a fresh
 * instance, so every object reachable from the source must be serializable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace FuncLib {
    /// <summary>
    /// A class of copy functions allowing for a deep/dual initialization of an object of a given type.
    /// </summary>
    public static class ObjectCopier {

        #region Clone
        /// <summary>
        /// Perform a deep Copy of the object, via Serialization of the original object.
        /// </summary>
        /// <typeparam name="T">Type to clone</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T source) {
            // The check uses the static type T, not the runtime type, and comes before the null
            // check, so even a null source of a non-serializable T throws ArgumentException.
            if (!typeof(T).IsSerializable) {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (object.ReferenceEquals(source, null)) {
                return default(T);
            }

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream) {
                formatter.Serialize(stream, source);
                // Rewinding to the start lets deserialization read what was just written.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
        #endregion
    }
}
