/*
 * Holds one report answer as a text and type pair, stored in JSON under "Text" and "Type", with
 * value equality over both fields.
 */
using System;
using Core.Books;
using Newtonsoft.Json;

namespace Core.ReportViewer
{
    public class ReportAnswer: IEquatable<ReportAnswer>
    {
        [JsonProperty(PropertyName = "Text")]
        public readonly string Text;
        [JsonProperty(PropertyName = "Type")]
        public readonly ReportAnswerType Type;

        [JsonIgnore]
        public bool IsSpace => Type == ReportAnswerType.Space;

        /// <summary>
        /// Lets Json.NET create an instance and fill the readonly fields through their JsonProperty
        /// attributes.
        /// </summary>
        [JsonConstructor]
        private ReportAnswer()
        {
        }

        public ReportAnswer(string text, ReportAnswerType type)
        {
            Text = text;
            Type = type;
        }

        public bool Equals(ReportAnswer other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Text == other.Text && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ReportAnswer);
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal answers hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Text, (int)Type);
        }

        /// <summary>
        /// True only for Wrong answers whose text contains the TextData._132 marker.
        /// </summary>
        public bool NotInTime()
        {
            return Type == ReportAnswerType.Wrong && Text.Contains(TextData._132_ВыполненоВнеПоряка);
        }
    }
}
