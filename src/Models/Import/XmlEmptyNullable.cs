/*
 * Lets XmlSerializer read optional value-type elements: an empty or self-closing element gives no
 * value instead of a parse failure, and any other text is parsed into T. Writing throws
 * NotSupportedException, and the implicit conversion from T gives a value with HasValue set.
 */
using Develope.Helpers;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GarraRex.Models.Import
{
	public struct XmlEmptyNullable<T> : IXmlSerializable where T : struct
	{
		private T value;
		private bool hasValue;

		public bool HasValue { get { return hasValue; } }
		public T Value { get { return value; } }

		private XmlEmptyNullable(T value)
		{
			hasValue = true;
			this.value = value;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// A self-closing element has no closing tag to consume.
			if (reader.IsEmptyElement)
			{
				hasValue = false;
				reader.Read();
				return;
			}

			// ReadString takes the element's text. An empty result means no value, and
			// ReadEndElement then consumes the end tag in both cases.
			var content = reader.ReadString();
			if (string.IsNullOrEmpty(content))
			{
				hasValue = false;
			}
			else
			{
				// Decimals parse with en-US rules, so "1,234.5" gives 1234.5. DateTime needs
				// exactly the dd.MM.yyyy form, and other types go through
				// ReflectionHelper.ChangeType. Text in the wrong format throws.
				value = (typeof(T) == typeof(decimal)) ? (T)(object)decimal.Parse(content, System.Globalization.CultureInfo.GetCultureInfo("en-US"))
					: (typeof(T) == typeof(DateTime)) ? (T)(object)DateTime.ParseExact(content, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture)
					: ReflectionHelper.ChangeType<T, string>(content, System.Globalization.CultureInfo.InvariantCulture);

				hasValue = true;
			}

			reader.ReadEndElement();
		}

		public T? AsNullable => (hasValue) ? new T?(value) : null;

		public void WriteXml(XmlWriter writer)
		{
			throw new NotSupportedException();
		}

		public static implicit operator XmlEmptyNullable<T>(T value) => new XmlEmptyNullable<T>(value);
	}
}
