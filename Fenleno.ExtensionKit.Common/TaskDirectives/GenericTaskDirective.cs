/*
 * Two general-purpose serializable directives that carry one or two typed payload values plus a
 * display name inherited from TaskDirectiveWithDisplayName. The typed constructors set DisplayName
 * first and then the items. The parameterless constructors leave the items at their type defaults.
 */
using MFiles.VAF.Extensions;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class GenericTaskDirective<TA> : TaskDirectiveWithDisplayName
    {
        private TA _item1;

        public GenericTaskDirective()
        {

        }

        /// <summary>
        /// Passing no display name stores null in DisplayName.
        /// </summary>
        public GenericTaskDirective(TA item1, string displayName = null) : this()
        {
            DisplayName = displayName;
            Item1 = item1;
        }

        [DataMember]
        public TA Item1
        {
            get
            {
                return _item1;
            }

            set
            {
                _item1 = value;
            }
        }
    }

    [DataContract]
    public class GenericTaskDirective<TA, TB> : TaskDirectiveWithDisplayName
    {
        private TA _item1;
        private TB _item2;

        public GenericTaskDirective()
        {

        }

        /// <summary>
        /// Item1 and Item2 may be of different types. Each must be serializable by the data
        /// contract serializer for the directive to round-trip.
        /// </summary>
        public GenericTaskDirective(TA item1, TB item2, string displayName = null) : this()
        {
            DisplayName = displayName;
            Item1 = item1;
            Item2 = item2;
        }

        [DataMember]
        public TA Item1
        {
            get
            {
                return _item1;
            }

            set
            {
                _item1 = value;
            }
        }

        [DataMember]
        public TB Item2
        {
            get
            {
                return _item2;
            }

            set
            {
                _item2 = value;
            }
        }
    }
}
