using CustomForms.Core.Constants;
using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;
using CustomForms.Core.Abstractions;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Signature field that keeps the drawn strokes as arrays of points. Assigning Strokes also
    /// saves them as temporary data through UpdateTemporary. The constructor restores strokes saved
    /// at &lt;page&gt;.&lt;name&gt;, then reads the clear and sign labels and the height.
    /// </summary>
    public class SignatureField : MediaField
    {
        public float Height { get; private set; } = 300;

        private Point[][] strokes;
        public Point[][] Strokes
        {
            get
            {
                return strokes;
            }

            set
            {
                strokes = value;
                UpdateTemporary(JToken.FromObject(value));
            }
        }

        public string ClearLabel { get; private set; }

        public string SignLabel { get; private set; }

        public SignatureField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            LoadStrokes();

            ClearLabel = fieldDefinition.Value<string>("clear_label");
            SignLabel = fieldDefinition.Value<string>("sign_label");
            // A missing or null "height" keeps the default of 300.
            Height = fieldDefinition.Value<float?>("height") ?? Height;
        }

        private void LoadStrokes()
        {
            string path = PageName + "." + Name;
            var temporary = GetTemporaryData(path);
            // With nothing saved, Strokes stays null.
            if (temporary == null) return;

            // Assigned through the setter, so the restored strokes are saved to temporary data
            // again straight away.
            Strokes = temporary.ToObject<Point[][]>();
        }
	}
}
