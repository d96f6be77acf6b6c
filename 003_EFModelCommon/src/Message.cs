/*
 * Holds a feedback message (product, release, type, email, text) and converts it to and from a
 * flat text body in which each "name=value" field is followed by "%0A". BuildHTTPBody writes the
 * fields in a fixed order. LoadFromHTTPBody reads them back in that same order, because each
 * search starts where the previous field ended. The message field is taken as everything up to the
 * end of the body.
 */
using System;
using System.Text;

namespace EFModelCommon
{
    public class Message
    {
        public enum MessageType
        {
            BugReport,
            Suggestion,
            Unknown
        };

        private string _product;
        private string _release;
        private MessageType _type;
        private string _from;
        private string _msg;

        public Message()
        {

        }

        public string Product { get { return _product; } set { _product = value; } }
        public string Release { get { return _release; } set { _release = value; } }
        public MessageType Type { get { return _type; } set { _type = value; } }
        public string Email { get { return _from; } set { _from = value; } }
        public string Msg { get { return _msg; } set { _msg = value; } }


        public void Clear()
        {
            Type = MessageType.BugReport;
            Email = String.Empty;
            Msg = String.Empty;
        }

        public string BuildHTTPBody()
        {
            StringBuilder body = new StringBuilder();

            body.Append("product=").Append(string.IsNullOrEmpty(this.Product) ? string.Empty : this.Product).Append("%0A");
            body.Append("release=").Append(string.IsNullOrEmpty(this.Release) ? string.Empty : this.Release).Append("%0A");
            // Any type other than BugReport, including Unknown, is written as "Suggestion".
            body.Append("type=").Append((this.Type == MessageType.BugReport) ? "Bug report" : "Suggestion").Append("%0A");
            body.Append("email=").Append(string.IsNullOrEmpty(this.Email) ? string.Empty : this.Email).Append("%0A");
            body.Append("message=").Append(string.IsNullOrEmpty(this.Msg) ? string.Empty : this.Msg).Append("%0A");

            return body.ToString();
        }


        public void LoadFromHTTPBody(string body)
        {
            int pos = 0;
            int p2 = 0;

            // Clear resets Type, Email and Msg but not Product or Release, which the next two
            // lines overwrite anyway.
            this.Clear();

            this.Product = extractField("product=", body, ref pos, ref p2);
            this.Release = extractField("release=", body, ref pos, ref p2);
            string aux = extractField("type=", body, ref pos, ref p2);
            if (aux == "Bug report")
                this.Type = MessageType.BugReport;
            else if (aux == "Suggestion")
                this.Type = MessageType.Suggestion;
            else
                this.Type = MessageType.Unknown;

            this.Email = extractField("email=", body, ref pos, ref p2);
            // The search starts at p2, the end of the email field, so it skips the earlier fields.
            pos = body.IndexOf("message=", p2);

            if (pos >= 0)
            {                
                if ((body.Length > (pos + "message=".Length)))
                {
                    // End of message is considered the end of HTTP body
                    // (in this version anyway)
                    string msg = body.Substring(pos + "message=".Length, body.Length - pos - "message=".Length);
                    this.Msg = msg.Trim();
                }
            }
        }

        /// <summary>
        /// Finds fieldName at or after end and returns the trimmed text from there up to the next
        /// "%0A", or to the end of input. It updates start and end so the next call continues after
        /// this field. Example: for "product=A%0Arelease=B" with end 0, start becomes 0 and end
        /// becomes 9, so the call returns "A"; the next call finds "release=" at 12.
        /// </summary>
        private string extractField(string fieldName, string input, ref int start, ref int end)
        {
            // If the field is absent, start becomes -1, end is left unchanged and an empty string
            // is returned.
            start = input.IndexOf(fieldName, end);
            if (start >= 0)
                end = start;

            // A field name at the very end of the input, with nothing after it, yields an empty
            // string.
            if ((start >= 0) && (input.Length > (start + fieldName.Length)))
            {
                end = input.IndexOf("%0A", start);
                if (end < 0)
                    end = input.Length;

                string field = input.Substring(start + fieldName.Length, end - start - fieldName.Length);
                return field.Trim();
            }

            return String.Empty;
        }

    }
}
