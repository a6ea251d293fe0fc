/*
 * Represents a single integer counter clamped at zero by its setter. The counter is raised or
 * lowered by an integer step parsed from the first string argument, and it can be parsed from
 * plain integer text.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    public class SimpleNumbering : INumbering
    {
        public int Number
        {
            get
            {
                return _number;
            }
            private set
            {
                _number = value < 0 ? 0 : value;
            }
        }
        
        public object Value
        {
            get
            {
                return Number;
            }
        }

        /// <summary>
        /// The counter starts at 1 when no number is given.
        /// </summary>
        public SimpleNumbering()
        {
            this.Number = 1;
        }
        
        public SimpleNumbering(int number)
        {
            this.Number = number;
        }

        /// <summary>
        /// Example: 5 with "3" becomes 8. A negative step such as "-2" is accepted and lowers the
        /// number, and non-integer text throws ArgumentException.
        /// </summary>
        public void Increment(params string[] args)
        {
            if (int.TryParse(args[0], out var s))
            {
                this.Number = Number + s;
            }
            else
            {
                throw new System.ArgumentException("Invalid string. Increment step should be a positive integer number.", "step");
            }
        }

        /// <summary>
        /// Example: 2 with "5" gives -3, which the setter clamps to 0.
        /// </summary>
        public void Decrement(params string[] args)
        {
            if (int.TryParse(args[0], out var s))
            {
                this.Number = Number - s;
            }
            else
            {
                throw new System.ArgumentException("Invalid string. Decrement step should be a positive integer number.", "step");
            }
        }

        public override string ToString()
        {
            var v = Value;

            return v == null ? null : v.ToString();
        }
        
        /// <summary>
        /// Any text that int.TryParse accepts succeeds, so "-4" returns true with a number clamped
        /// to 0.
        /// </summary>
        public static bool TryParse(string versionString, out SimpleNumbering version)
        {
            SimpleNumbering r = null;
            
            if (int.TryParse(versionString, out var i))
            {
                r = new SimpleNumbering(i);
            }

            version = r;

            return r != null;
        }

        private int _number;
    }
}
