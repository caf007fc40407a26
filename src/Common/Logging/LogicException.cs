/*
 * Defines the error codes the server reports and an exception that carries one.
 * GenerateSoapException turns the exception into a SOAP fault, so the code reaches the client both
 * as the fault code and inside the detail element.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml;

namespace SelraNia.Common.Logging
{
    public enum ServerErrorCodes
    {
        None = 0,
        GeneralError = 1,
        InternalError = 2,
        InvalidSession = 3,
        OldClientVersion = 4,
        LicenseError = 5
    }

    /// <summary>
    /// An error the server reports to its client, with the code the client acts on.
    /// </summary>
    public class LogicException : Exception
    {
        public LogicException(string message, ServerErrorCodes code)
            : this(message, code, null)
        {
        }

        protected LogicException(string message, ServerErrorCodes code, Exception inner)
            : base(message, inner)
        {
            Code = code;
        }

        public ServerErrorCodes Code { get; private set; }

        /// <summary>
        /// Throws this error as a SOAP fault whose fault code and detail carry the error code.
        /// </summary>
        public void GenerateSoapException(string actor)
        {
            XmlDocument doc = new XmlDocument();
            // The detail element uses the name and namespace that SoapException expects. It holds
            // one ErrorCode child with the code's number, for example 3 for InvalidSession.
            XmlNode detail = doc.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
            XmlElement code = doc.CreateElement("ErrorCode");
            code.InnerText = ((int)Code).ToString();
            detail.AppendChild(code);
            // This call always throws. The fault code's local name is the enum member's name, and
            // this exception becomes the fault's inner exception.
            throw new SoapException(Message, new XmlQualifiedName(Code.ToString(), "http://selrania.com/webservices/"), actor, detail, this);
        }
    }

    public class InternalException : LogicException
    {
        /// <summary>
        /// The message is the fixed prefix followed by the inner exception's message, and the inner
        /// exception is kept.
        /// </summary>
        public InternalException(Exception inner)
            : base("Internal server error: " + inner.Message, ServerErrorCodes.InternalError, inner)
        {
        }
    }

    public class InvalidSessionException : LogicException
    {
        public InvalidSessionException(string message)
            : base(message, ServerErrorCodes.InvalidSession)
        {
        }
    }
}
