/*
 * Reads a text value from an XML tree by following a dot-separated path of child element names
 * from a fixed root, returning null instead of throwing when the path cannot be followed.
 */
using System;
using System.Web;
using System.Xml.Linq;
using Auth.API.Const;

namespace Auth.API.Helpers
{
    public class XMLRetriever
    {
        private XElement root;

        public XMLRetriever(XElement _root)
        {
            this.root = _root;
        }

        // ex. param = "appDomains.appIds.ios"
        public string GetParameter(string param)
        {
            string finalResult = null;
            XElement tempResult = null;
            try
            {
                // For "appDomains.appIds.ios" the loop steps root→appDomains→appIds→ios and
                // returns the Value of ios. A missing element leaves result null so result.Value
                // throws, which the catch turns into null; paths longer than 100 labels also yield
                // null.
                var labels = param.Split('.');
                var count = 100;
                for (int i = 0; i < count; ++i)
                {
                    var result = (i == 0) ? this.root.Element(labels[i]) : tempResult.Element(labels[i]);
                    if (i == labels.Length - 1)
                    {
                        finalResult = result.Value;
                        break;
                    }
                    tempResult = result;
                }
                return finalResult;
            }
            catch { return null; }
        }
    }
}
