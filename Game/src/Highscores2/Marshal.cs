using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Highscores2
{
    /// <summary>
    /// One interface for both reading and writing: each field passes by ref and is filled or read
    /// depending on the direction the implementation runs.
    /// </summary>
    public interface Marshal
    {
        /// <summary>
        /// Used for serialization and descerialization of DateTime data types.
        /// </summary>
        /// <param name="name">Identifier for this data</param>
        /// <param name="date">DateTime variable to be serialized/descerialized</param>
        void Marshal(string name, ref DateTime date);

        /// <summary>
        /// Used for serialization and descerialization of string data types.
        /// </summary>
        /// <param name="name">Identifier for this data</param>
        /// <param name="txt">String variable to be serialized/descerialized</param>
        void Marshal(string name, ref string txt);

        /// <summary>
        /// Used for serialization and descerialization of int data types.
        /// </summary>
        /// <param name="name">Identifier for this data</param>
        /// <param name="val">Int variable to be serialized/descerialized</param>
        void Marshal(string name, ref int val);
    }
}
