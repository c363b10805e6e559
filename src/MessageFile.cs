using System;

namespace Goal
{
    /// <summary>
    /// This struct stores text that appears in the message box in the playing field.
    /// XNA Content Pipeline can not generate multiple file formats from XML file, but
    /// we manage to read it, so it is not necesarry to store it in XLS or other non-XML
    /// format. The advantage is that we can make an arraw of strings.
    /// </summary>
    [Serializable]
    public struct MessageFile
    {
        /// <summary>
        /// One entry per message shown in the field's message box.
        /// </summary>
        public string[] message;
    }
} // namespace
