// Stand-in for the game's account and data server: the reply document the client parses
// (LorsaVex/CloudResult.cs): <r><c>Error name</c><t>seconds</t><d><kv><k>..</k><v>..</v></kv>...</d>...</r>.
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;

namespace CloudServer
{
    /// <summary>One reply: a LorsaVex.Error name and rows of key/value pairs (one &lt;d&gt; per row).</summary>
    public sealed class Reply
    {
        public readonly string Code;
        readonly List<List<KeyValuePair<string, string>>> rows = new List<List<KeyValuePair<string, string>>>();

        public Reply(string code)
        {
            Code = code;
        }

        public static Reply Ok()
        {
            return new Reply(Codes.OperationSuccess);
        }

        public static Reply Fail(string code)
        {
            return new Reply(code);
        }

        /// <summary>Adds a row from alternating keys and values.</summary>
        public Reply Row(params string[] keysAndValues)
        {
            List<KeyValuePair<string, string>> row = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
            {
                row.Add(new KeyValuePair<string, string>(keysAndValues[i], keysAndValues[i + 1] ?? ""));
            }
            rows.Add(row);
            return this;
        }

        public string ToXml(double seconds)
        {
            StringBuilder sb = new StringBuilder("<r><c>").Append(Code).Append("</c><t>")
                .Append(seconds.ToString("0.######", CultureInfo.InvariantCulture)).Append("</t>");
            foreach (List<KeyValuePair<string, string>> row in rows)
            {
                sb.Append("<d>");
                foreach (KeyValuePair<string, string> kv in row)
                {
                    sb.Append("<kv><k>").Append(SecurityElement.Escape(kv.Key)).Append("</k><v>")
                        .Append(SecurityElement.Escape(kv.Value)).Append("</v></kv>");
                }
                sb.Append("</d>");
            }
            return sb.Append("</r>").ToString();
        }
    }

    /// <summary>The LorsaVex.Error names the server answers with (ChartboostSDK/RoomEnum.cs).</summary>
    public static class Codes
    {
        public const string OperationSuccess = "OperationSuccess";
        public const string OperationFailed = "OperationFailed";
        public const string BadRequest = "BadRequest";
        public const string RegistrationRequired = "RegistrationRequired";
        public const string LoginRequired = "LoginRequired";
        public const string AuthenticationFailed = "AuthenticationFailed";
        public const string UnavailableEmailAddress = "UnavailableEmailAddress";
        public const string UnavailableUserAlias = "UnavailableUserAlias";
        public const string ObsoleteProtocolVersion = "ObsoleteProtocolVersion";
        public const string InvalidUserAlias = "InvalidUserAlias";
        public const string InvalidEmailAddress = "InvalidEmailAddress";
        public const string RegistrationDataIncorrect = "RegistrationDataIncorrect";
    }
}
