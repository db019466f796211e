/*
 * Holds one scale's configured settings: serial-line parameters, the markers framing each reading,
 * and the positions used to cut out the weight and its display text.
 */
namespace RecordWeight.Config
{
    public class Scale
    {
        public string name { get; set; }
        public string port_name { get; set; }
        public string folder { get; set; }
        public int speed { get; set; }
        public int data_bits { get; set; }
        /// <summary>
        /// Stop bits, parity and flow control are enum member names, parsed case-insensitively by
        /// ScaleValues.
        /// </summary>
        public string stop_bits { get; set; }
        public string parity { get; set; }
        public string flow_control { get; set; }
        public int start_character { get; set; }
        public int end_character { get; set; }
        public string start_word { get; set; }
        public string end_word { get; set; }
        public int string_length { get; set; }
        public int start_cut_position { get; set; }
        public int end_cut_position { get; set; }
        public int start_cut_screen_position { get; set; }
        public int end_cut_screen_position { get; set; }
        public int waiting_time { get; set; }
    }
}
