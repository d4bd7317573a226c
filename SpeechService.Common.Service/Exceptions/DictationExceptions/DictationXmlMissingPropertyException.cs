namespace SpeechService.Common.Service.Exceptions.DictationExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions for missing xml property.
    /// </summary>
    public class DictationXmlMissingPropertyException : ApplicationException
    {
        /// <summary>
        /// Gets the name of property caused to triged the current exception.
        /// </summary>
        public string PropertyName { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="DictationXmlMissingPropertyException"/> class.
        /// </summary>
        /// <param name="propertyName">The name of property in xml caused to trigged current exception.</param>
        public DictationXmlMissingPropertyException(string propertyName) : base(propertyName)
        {
            // Raised when a required property identifier is absent; the name is kept as the
            // message as well as in PropertyName.
            PropertyName = propertyName;
        }
    }
}
