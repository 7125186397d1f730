// Stands in for SharpSerializer's XML settings: the text encoding of the files and streams it writes.
using System.Text;

namespace Polenter.Serialization
{
    public class SharpSerializerXmlSettings
    {
        public SharpSerializerXmlSettings()
        {
            Encoding = new UTF8Encoding(false);
        }

        public Encoding Encoding { get; set; }
    }
}
