namespace SpeechService.Common.Service.Exceptions.DictationExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions for invalid xml values.
    /// </summary>
    public class DictationXmlInvalidValueException : ApplicationException
    {
        /// <summary>
        /// Gets the name of property caused to triged the current exception.
        /// </summary>
        public string PropertyName { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="DictationXmlInvalidValueException"/> class with the specified property name.
        /// </summary>
        /// <param name="propertyName">The name of property in xml caused to trigged current exception.</param>
        public DictationXmlInvalidValueException(string propertyName) : base(propertyName)
        {
            // The property name is also the exception message, so logs that show only the message
            // still identify the offending property.
            PropertyName = propertyName;
        }
    }
}
