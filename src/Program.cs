using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace FreestylerConsoleApplication
{
    class Program
    {
        static void Main(string[] args)
        {
            sendmessage sendmsg = new sendmessage();
            int slot = 0;
            int start = -1;
            int stop = -1;
            String sequence = "";
            byte options = 0x00;
            int code = -1;
            byte code_option = 0x01;
            //parse argumet sequence
            string paramstr = String.Concat(args.Select(a => " " + a));
            string[] strings = paramstr.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> dict;
            try
            {
                // Each key=value piece is split on '='; a piece without '=' throws
                // IndexOutOfRangeException and a repeated key throws ArgumentException, both
                // caught below so no option from this call takes effect.
                dict = strings.ToDictionary(s => s.Split('=')[0], s => s.Split('=')[1]);
                if (dict.ContainsKey("slot")) { int.TryParse(dict["slot"], out slot); }
                if (dict.ContainsKey("start")) { int.TryParse(dict["start"], out start); }
                if (dict.ContainsKey("stop")) { int.TryParse(dict["stop"], out stop); }
                if (dict.ContainsKey("options")) { byte.TryParse(dict["options"], out options); }
                if (dict.ContainsKey("sequence")) { sequence = dict["sequence"]; }
                if (dict.ContainsKey("code")) { int.TryParse(dict["code"], out code); }
                if (dict.ContainsKey("value")) { byte.TryParse(dict["value"], out code_option); }
                if (dict.ContainsKey("blackout")) //do blackout
                {
                    // Blackout is sent as command 2 with value 1 as soon as the key is present,
                    // whatever value it carries, and before any sequence is loaded.
                    sendmsg.sendCommandMessage(2, 1);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            
            //
            // Play a sequence with these commands:
            //
            // 
            // %1 - sequence
            // %2 - options
            // %3 - start time
            // %4 - stop time
            //
            string slot_str = "";
            // Slots below 10 are zero-padded to two digits, so slot 3 becomes "03" and the load
            // text reads "03name.chb"; a negative slot gives a string like "0-1", which
            // Convert.ToByte below rejects with an exception.
            if (slot < 10){
                slot_str = "0" + slot.ToString();
            }
            else
            {
                slot_str = slot.ToString();
            }
            if (sequence.Length > 0)
            {
                
                // new format selects a slot in addition to sequence name

                // load the sequence into the slot
                byte[] seqmsg1 = System.Text.Encoding.ASCII.GetBytes(slot_str + sequence + ".chb");
                // set the options
                byte[] seqmsg2 = {Convert.ToByte(slot_str), options};
                // send sequence playing command messages (otherwise we can't 
                // control sequences with this program (including by using
                // freestyler itself
                sendmsg.sendByteMessage(seqmsg1, 5); // 5 is for text
                // The options message must follow the text message, because both refer to the slot
                // named in the load text.
                sendmsg.sendByteMessage(seqmsg2, 6); // 6 is for sequence options

                // play sequence - this is also the command to start it now
                sendmsg.sendCommandMessage(505 + slot, 1);

            }
            // Start and stop numbers map to consecutive command ranges, so start=2 sends command
            // 507 and stop=2 sends command 527.
            if (start > -1)
            {
                    // turn it on
                    sendmsg.sendCommandMessage(505 + start, 1);
            }
            if (stop > -1)
            {
                // turn it off
                sendmsg.sendCommandMessage(525 + stop, 1);
            }

            //
            // 2.3.5
            // Use command functions
            //
            if (code > -1)
            {
                //
                // send messages with commands and values
                // codes and values are defined in the command_list.xls file.
                //
                sendmsg.sendCommandMessage(code, code_option);
            }
        }
    }


    class sendmessage
    {
        public struct COPYDATASTRUCT
        {
            /// Define the data to send
            public int dwData;
            /// Number of bytes in data
            public int cbData;
            /// Memory address of the data to send
            [MarshalAs(UnmanagedType.I4)]
            public int lpData;
        }

        // For WM_COPYDATA message next are necessary
        const int WM_COPYDATA = 0x004A; // copy string

        const int WM_USER = 0x400; // to the parent for user

        //Send a message. Function defines:
        //- myMessage address-numeric one using PtrToStr byte array original address
        //- strLen message length
        //Than calls FreestyleControlRS hWnd-Freestyler window
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);
        //
        // send int for command interface
        //
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, int LParam);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        private static System.Int32 VarPtr(System.Object o)
        {

            // The object is pinned only long enough to read its address; once freed the garbage
            // collector may move the array, so the caller keeps its own pin until SendMessage
            // has copied the data.
            System.Runtime.InteropServices.GCHandle handle =
                System.Runtime.InteropServices.GCHandle.Alloc
                (o, System.Runtime.InteropServices.GCHandleType.Pinned);

            System.IntPtr retVal = handle.AddrOfPinnedObject();

            handle.Free();

            // ToInt32 throws OverflowException in a 64-bit process if the address exceeds the int
            // range, so this relies on running as a 32-bit process.
            return retVal.ToInt32();

        }

        public void sendByteMessage(byte[] DMXvalues, int functionCode)
        {
            COPYDATASTRUCT strct;
            GCHandle pin = GCHandle.Alloc(DMXvalues, GCHandleType.Pinned);
            strct.dwData = functionCode; //functionCode
            strct.lpData = sendmessage.VarPtr(DMXvalues);
            strct.cbData = DMXvalues.Length;
            int fs = freestylerConnected();

            if (fs != 0)
            {
                sendmessage.SendMessage(fs, sendmessage.WM_COPYDATA, 0, ref strct);
            }
            pin.Free();
        }

        //get freestyler command number and it's parameter
        public void sendCommandMessage(int command, int value)
        {
            int fs = freestylerConnected();
            if (fs != 0)
            {
                sendmessage.SendMessage(fs, sendmessage.WM_USER, command, value);
            }
        }


        //check if the freestyler software is running - it should be!
        private int freestylerConnected()
        {
            // The target window is found only by the exact title "FS"; a zero handle means it was
            // not found and every send is skipped.
            int hWnd = sendmessage.FindWindow(null, "FS");
            return hWnd;
        }

    }
}
