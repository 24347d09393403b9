/*
 * Reads one string character by character, with a one-step rewind. GetNextChar returns the next
 * character and advances, while Peek looks without advancing. Both give null once the index
 * reaches the end. Initialize resets the index to zero, and StepBack never goes below zero.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    using System;

    public class StringStepbackBuffer
    {
        private int _index;

        private string _string = string.Empty;

        public void Initialize(string s)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            _string = s;
            _index = 0;
        }

        public bool IsEof
        {
            get { return _index >= _string.Length; }
        }

        public char? Peek
        {
            get { return IsEof ? (char?)null : _string[_index]; }
        }

        public char? GetNextChar()
        {
            return IsEof ? (char?)null : _string[_index++];
        }

        public void StepBack()
        {
            if (_index > 0)
            {
                _index--;
            }
        }
    }
}
