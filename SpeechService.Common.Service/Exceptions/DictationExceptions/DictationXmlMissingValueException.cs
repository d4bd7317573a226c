namespace SpeechService.Common.Service.Exceptions.DictationExceptions
{
    using System;


    /// <summary>
    /// Defines exceptions for missing xml value.
    /// </summary>
    public class DictationXmlMissingValueException : ApplicationException
    {
        /// <summary>
        /// Gets the name of property caused to triged the current exception.
        /// </summary>
        public string PropertyName { get; private set; }

  
        /// <summary>
        /// Initializes a new instance of the <see cref="DictationXmlMissingValueException"/> class.
        /// </summary>
        /// <param name="propertyName">The name of property in xml caused to trigged current exception.</param>
        public DictationXmlMissingValueException(string propertyName) : base(propertyName)
        {
            // Raised when a DictationProperties entry has an identifier element but no following
            // value element.
            PropertyName = propertyName;
        }
    }
}
