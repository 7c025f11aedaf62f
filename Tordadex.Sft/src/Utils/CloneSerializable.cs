using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Tordadex.Sft.Utils
{
	/// <summary>
	/// Erzeugt eine Kopie von Klassen die als Serializable gekennzeichnet sind.
	/// </summary>
	public static class CloneSerializable
	{
		///<summary>
		/// Erzeugt ein Objekt vom Typ T wenn T 
		///	folgende eigenschaften besitzt:
		///  [Serializable]
		///	 oder
		///	 implementiert der ISerializable Interface
		///</summary>
		///<param name="source">Objekt von dem eine Kopie erstellt werden soll.</param>
		///<typeparam name="T">Klasse vom Objekt</typeparam>
		///<returns>Kopie eines objektes</returns>
		public static T Clone<T>(T source)
		{
			//Check if its Attribut is Serializable
			if (!(source is ISerializable) && !Attribute.IsDefined(typeof(T), typeof(SerializableAttribute))) {
				// Only the static type T and a runtime ISerializable are checked, so a derived
				// instance passed as a marked base type still reaches the formatter.
				throw new Exception("Object is not serializable");
			}

			MemoryStream stream = new MemoryStream();
			BinaryFormatter f = new BinaryFormatter();
			//Serialize the object
			f.Serialize(stream, source);
			// The stream must be rewound after writing, otherwise Deserialize starts at the end
			// and fails.
			stream.Position = 0;

			//Deserialize the stream and assigning it to the destination object
			object result = f.Deserialize(stream);
			stream.Close();

			// The cast always holds because the formatter rebuilds the same runtime type it wrote.
			return (T)result;
		}
	}
}
