/*
 * Turns HTTP responses from a REST call service into plain values: a session id and state, the rel
 * names of offered links, a forwarding href and the forwarding status. Each handler parses an XML
 * body and reads fixed element paths only for the status codes it expects. When the status differs
 * or parsing fails, it returns an empty string, list or dictionary. Failures other than
 * out-of-memory are logged at debug level and swallowed, so callers see a missing key rather than
 * an exception. The two call forwarding handlers read and close the response body through
 * ConvertHTTPWebResponseToString.
 */
namespace RestProvider
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Net;
    using System.IO;
    using Framework;
    using System.Text;

    using System.Net.NetworkInformation;

    /// <summary>
    /// Holds no fields, so its methods share no state and can be called in any order on one
    /// instance.
    /// </summary>
    public class RestAdapter
    {
        // return sessionId and state
        public StringStringDictionary HandleMakeCallResponse(HttpWebResponse response, string myRspMsg)
        {
            // Stays empty when the status is not 201 Created or parsing fails. If the href is
            // added but the state element is missing, the caught exception leaves only "sessionid"
            // in it.
            StringStringDictionary sessionData = new StringStringDictionary();

            try
            {
                // The body is passed in separately from the response, so this method never reads
                // or closes the response stream. Malformed XML throws here and ends in the general
                // catch with an empty result.
                XElement xmlRsp = XElement.Parse(myRspMsg);

                if (response.StatusCode == HttpStatusCode.Created)
                {
                    sessionData.Add("sessionid", xmlRsp.Element("originator").Element("connection").Attribute("href").Value);
                    sessionData.Add("state", xmlRsp.Element("originator").Element("connection").Element("state").Value);
                }
            }
            catch (OutOfMemoryException oex)
            {
                // Out-of-memory is rethrown unchanged so it reaches the caller instead of being
                // logged and hidden like other failures.
                throw;
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug("Make Call fail when handle make call response: " + ex.Message, ex);
            }

            return sessionData;
        }

        /// <summary>
        /// Get supported functions from make call response
        /// </summary>
        /// <param name="myRspMsg"></param>
        /// <returns></returns>
        public IList<String> GetMySupportedFunctionsFromRsp(HttpWebResponse response, string myRspMsg)
        {
            // Filled with each link's rel value. A link without a rel attribute throws, which
            // leaves only the rels collected before it.
            IList<String> rp = new List<String>();
           
            try
            {
                XElement xmlRsp = XElement.Parse(myRspMsg);

                // 201 Created nests the links under originator/connection, while 202 Accepted and
                // 200 OK put them directly under the root. Any other status returns an empty list.
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    IEnumerable<XElement> allLinks = xmlRsp.Element("originator").Element("connection").Elements("link");
                    foreach (XElement link in allLinks)
                    {
                        rp.Add(link.Attribute("rel").Value);
                    }
                }
                else if (response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.OK)
                {
                    IEnumerable<XElement> allLinks = xmlRsp.Elements("link");
                    foreach (XElement link in allLinks)
                    {
                        rp.Add(link.Attribute("rel").Value);
                    }
                }
            }
            catch (OutOfMemoryException oex)
            {
                throw;
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug("Make Call fail when get supported functions from response: " + ex.Message, ex);
            }

            return (rp);
        }

        // parse call forwarding response
        // return forward_href
        public String HandleCallForwardingResponse(HttpWebResponse response)
        {
            string forwardHref = string.Empty;
            try
            {
                // Reads the whole body and closes the response, so its stream can't be read again
                // after this point.
                string strRspMsg = ConvertHTTPWebResponseToString(response);

                Logger.UpdateLogFile("Call forwarding response: " + strRspMsg);
                XElement xmlRsp = XElement.Parse(strRspMsg);

                if (response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    // On 201 Created the href is an attribute of the root element itself. Any
                    // other status returns the empty string set above.
                    forwardHref = xmlRsp.Attribute("href").Value;
                }
            }
            catch (OutOfMemoryException oex)
            {
                throw;
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug("Call forwarding fail when handle call forwarding response: " + ex.Message, ex);
            }

            return forwardHref;
        }


        // parse call forwarding status response
        public  StringStringDictionary HandleCallForwardingStatusResponse(HttpWebResponse response)
        {
            // Headers are logged before ConvertHTTPWebResponseToString closes the response.
            Logger.Debug("GetCallForwardingStatus Response: \r\n" + response.Headers.ToString());
            StringStringDictionary ForwardStatusData = new StringStringDictionary();

            try
            {
                string strRspMsg = ConvertHTTPWebResponseToString(response);

                Logger.Debug("HandleCallForwardingStatusResponse: \r\n" + strRspMsg);
                XElement xmlRsp = XElement.Parse(strRspMsg);

                // A root without child elements has no forward element to read, so the dictionary
                // is returned empty. Otherwise it gets the keys "endpointuri" and "forwardhref".
                if (xmlRsp.HasElements)
                {
                    string endpointuri = xmlRsp.Element("forward").Element("endpoint").Element("endpoint-uri").Value;
                    ForwardStatusData.Add("endpointuri", endpointuri);
                    Logger.Debug("Call Forwarded to Line: " + endpointuri);

                    // Read after endpointuri is added, so a missing href attribute leaves a
                    // dictionary holding only "endpointuri".
                    string forwardHref = xmlRsp.Element("forward").Attribute("href").Value;
                    ForwardStatusData.Add("forwardhref", forwardHref);
                }
            }
            catch (OutOfMemoryException oex)
            {
                throw;
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug("Call forwarding fail when handle call forwarding status response: " + ex.Message, ex);
            }

            return ForwardStatusData;
        }

        /// <summary>
        /// Only logs the headers. The body is not read, and the returned dictionary is always
        /// empty.
        /// </summary>
        public StringStringDictionary HandleEC500StatusResponse(HttpWebResponse response)
        {
            Logger.Debug("HandleEC500Status Response: \r\n" + response.Headers.ToString());
            StringStringDictionary EC500StatusData = new StringStringDictionary();

            return EC500StatusData;
        }

        /// <summary>
        /// Decodes the entire body as UTF-8 and closes the response, stream and reader before
        /// returning; the using blocks then dispose the already closed objects again. Callers get
        /// the body once, because the response can't be read a second time afterwards.
        /// </summary>
        public string ConvertHTTPWebResponseToString(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string s = reader.ReadToEnd();
                response.Close();
                stream.Close();
                reader.Close();

                return s;
            }
        }
    }
}
