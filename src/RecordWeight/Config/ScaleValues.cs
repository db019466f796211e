/*
 * Adds a scale section to the shared base configuration and turns its raw settings into what the
 * serial reader needs: SerialPort enum values, and the start and end markers that frame a reading,
 * joined into a regex when both are present.
 */
using System;
using System.IO.Ports;
using KafkaQueue.Config;

namespace RecordWeight.Config
{
    public class ScaleValues : BaseConfigValues
    {
        public Scale scale { get; set; }
        public Scale GetScale()
        {
            return this.scale;
        }

        public Parity GetParity()
        {
            // Enum.Parse ignores case, so "even" and "Even" both give Parity.Even; a name matching
            // no member throws.
            return (Parity)Enum.Parse(typeof(Parity), GetScale().parity, true);
        }

        public int GetDataBits()
        {
            return GetScale().data_bits;
        }

        public StopBits GetStopBits()
        {
            return (StopBits)Enum.Parse(typeof(StopBits), GetScale().stop_bits, true);
        }

        public Handshake GetFlowControl()
        {
            return (Handshake)Enum.Parse(typeof(Handshake), GetScale().flow_control, true);
        }

        public string GetScaleName() {
            return GetScale().name;
        }

        /// <summary>
        /// Markers are inserted as written, so characters such as '.' or '+' keep their regex
        /// meaning. For example, start_word "W" and end_word "kg" give "W(.+?)kg". The result is
        /// null unless both markers are non-blank.
        /// </summary>
        public string GetReaderExpression()
        {
            String startWord = GetStartWord();
            String endWord = GetEndWord();
            if(startWord!=null&&startWord.Trim().Length>0&& endWord!=null && endWord.Trim().Length > 0)
            {
                return startWord + "(.+?)" + endWord;
            }
            return null;
        }
        public String GetStartWord()
        {
            String startWord = "";
            // A nonzero start_character code takes precedence over start_word. With neither set,
            // the result is an empty string, not null.
            if (GetScale().start_character!=0)
            {
                startWord = ((char)GetScale().start_character).ToString();
            }
            else if (GetScale().start_word != null && GetScale().start_word.Trim().Length > 0)
            {
                startWord = GetScale().start_word;
            }
            return startWord;
        }
        public String GetEndWord()
        {
            String endWord ="";
            if (GetScale().end_character != 0)
            {
                endWord = ((char)GetScale().end_character).ToString();
            }
            else if (GetScale().end_word != null && GetScale().end_word.Trim().Length > 0)
            {
                endWord = GetScale().end_word;
            }
            return endWord;
        }
        public int GetLength()
        {
            return GetScale().string_length;
        }



    }

}
