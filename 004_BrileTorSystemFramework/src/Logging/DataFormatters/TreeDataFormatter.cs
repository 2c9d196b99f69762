/*
 * Renders an object graph as indented text in which each nested list or map draws a vertical
 * column of link characters from its marker down to its last element. The public Format overloads
 * start a recursive Format with an empty stack of StackNode entries. Each collection level pushes
 * a node holding the column of its link character, and FormatPrefix replays the whole stack at the
 * start of every element line. A node's IsAtEnd flag is set just before its last element is
 * written, so deeper lines draw a blank in that column and the last element's own line gets a
 * terminator. Scalars are written inline using the base class's per-type formats; dictionary
 * entries print as parenthesised key/value pairs whose key width, reported by FormatDictionaryKey,
 * aligns nested values under their marker.
 */
namespace BrileTor.SystemFramework.Logging.DataFormatters
{
    using System;
    using System.Collections;
    using System.Text;
    using BrileTor.SystemFramework.Logging.Common;

    /// <summary>
    /// <para>
    /// This data formatter produces a somewhat complicated data structure. The result is arguably pretty difficult for a human to parse with the naked eye, but the specification is not geared towards humans in the first place
    /// </para>
    /// <para>
    /// Examples:
    /// </para>
    /// <para>
    /// -&lt;L&gt;
    /// |||-true
    /// |||-56
    /// |||-&lt;M&gt;
    /// ||| (k1, 34)
    /// ||| (k2, &lt;L&gt;
    /// ||| |||-a
    /// ||| |||+b
    /// +++-"c
    /// --&lt;M&gt;
    /// -- (k, false)
    /// -- (&lt;L&gt;, true)
    /// -- (&lt;M&gt;, &lt;M&gt;
    /// -- |-+ (123, 245)
    /// -- |+- (789, &lt;L&gt;
    /// -- ||+-a
    /// -- (&lt;M&gt;, &lt;L&gt;
    /// -- |-+-b
    /// --“ &lt;L&gt;
    /// --|-+"c
    /// -+"Hello
    /// </para>
    /// </summary>
    public sealed class TreeDataFormatter : DataFormatter
    {
        /// <summary>
        /// Default DateTime format set by the constructor: year, month and day, a literal T,
        /// 24-hour time with milliseconds, then the UTC offset. The leading fields are zero padded,
        /// so timestamps compare correctly as plain strings.
        /// </summary>
        const string TIMESTAMP_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz";
        /// <summary>
        /// Opens a list level when written after a link, and stands in for array or enumerable
        /// dictionary keys and values.
        /// </summary>
        const string LIST_MARKER = "<L>";
        /// <summary>
        /// Opens a map level, and stands in for dictionary keys and values that are themselves
        /// dictionaries.
        /// </summary>
        const string MAP_MARKER = "<M>";
        /// <summary>
        /// Drawn in a level's column while that level still has elements to come.
        /// </summary>
        const char VERTICAL_LINK_CHAR = '|';
        const char VERTICAL_LINK_PASSTHROUGH_CHAR = '|';
        /// <summary>
        /// Joins a link column to a nested collection's marker, as in "|-&lt;L&gt;".
        /// </summary>
        const char HORIZONTAL_LINK_CHAR = '-';
        /// <summary>
        /// Replaces the link character on the line of a level's last element.
        /// </summary>
        const char TERMINATOR_CHAR = '+';
        const string QUOTE = "\"";
        const string APOSTROPHE = "'";
        const string BLANK_STRING = "";
        const string DT = "DT";
        const string ELLIPSIS = "...";
        const string ELEMENT_SEPARATOR = ", ";
        const string PAD = "  ";
        /// <summary>
        /// Written unquoted for null elements, values and keys, so it stays distinct from the
        /// quoted string "NULL".
        /// </summary>
        const string NULL_VALUE = "NULL";
        const string BACKSLASH = "\\";
        const string BACKSLASH_ESCAPE = "\\\\";
        const string APOSTROPHE_ESCAPE = "\\'";
        const string QUOTE_ESCAPE = "\\\"";
        const string NEW_LINE_ESCAPE = "\\n";
        static readonly char SPACE_CHAR = ' ';
        static readonly char QUOTE_CHAR = '\"';
        static readonly char APOSTROPHE_CHAR = '\'';
        static readonly char COMMA_CHAR = ',';
        static readonly char NEW_LINE_CHAR = '\n';
        static readonly char COLON_CHAR = ':';
        static readonly char HYPHEN_CHAR = '-';
        static readonly char PERIOD_CHAR = '.';
        static readonly char T_CHAR = 'T';
        static readonly char P_CHAR = 'P';
        static readonly char H_CHAR = 'H';
        static readonly char M_CHAR = 'M';
        static readonly char S_CHAR = 'S';
        static readonly char BACKSLASH_CHAR = '\\';
        static readonly char OPEN_BRACKET_CHAR = '[';
        static readonly char CLOSE_BRACKET_CHAR = ']';
        static readonly char OPEN_PARENTHESIS_CHAR = '(';
        static readonly char CLOSE_PARENTHESIS_CHAR = ')';
        /// <summary>
        /// Lookup tables indexed directly by the year, the month/day/hour/minute/second values and
        /// the millisecond value. Only the year lookup is bounds checked, with a numeric fallback.
        /// </summary>
        static string [] yearStrings = Constants.YearStrings;
        static string [] dateStrings = Constants.DateStrings;
        static string [] millisecondStrings = Constants.MillisecondStrings;
        /// <summary>
        /// Only '\n' is matched and escaped inside strings; this is its string form for Replace.
        /// </summary>
        static string NEW_LINE_VALUE = NEW_LINE_CHAR.ToString();
        /// <summary>
        /// Written after every marker and between elements, but never after a level's last element,
        /// so the enclosing level decides what follows.
        /// </summary>
        static string NEW_LINE = "\r\n";
        /// <summary>
        /// Cached runs of spaces where entry i holds i spaces, filled once by the static
        /// constructor.
        /// </summary>
        static string [] padding;
        /// <summary>
        /// Spaces written before the root value. Deeper lines are indented through the stack
        /// instead, because the root collection's node sits one column past this width.
        /// </summary>
        int leftMarginWidth = 0;
        /// <summary>
        /// Prefix and Suffix are stored here and carried into copies by Copy.
        /// </summary>
        string prefix = null;
        string suffix = null;

        static TreeDataFormatter()
        {
            int i;

            // 31 entries cover widths 0 to 30. That is also the cap LeftMarginWidth enforces, so
            // padding[leftMarginWidth] always stays in range.
            padding = new string[31];
            padding[0] = BLANK_STRING;
            for (i = 1; i < padding.Length; i++)
            {
                // PadLeft on the empty string yields exactly i spaces.
                padding[i] = BLANK_STRING.PadLeft(i, SPACE_CHAR);
            }
        }

        /// <summary>
        /// Creates a <c>TreeDataFormatter</c> instance and sets the date time format to a lexicographically sortable format.
        /// </summary>
        public TreeDataFormatter()
            : base()
        {
            // Replaces the base class's date format with the sortable TIMESTAMP_FORMAT.
            m_dateTimeFormat = TIMESTAMP_FORMAT;
        }

        /// <summary>
        /// The specified string will be prepended to all events. This can be useful to elicit specific events for parsing
        /// </summary>
        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        /// <summary>
        /// The specified string will be appended to all events. This can be useful to elicit specific events for parsing
        /// </summary>
        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }

        /// <summary>
        /// This will prepend all lines with a number of spaces. The maximum value is 30.
        /// </summary>
        public int LeftMarginWidth
        {
            get { return leftMarginWidth; }
            // Clamped to 0..padding.Length-1 so the root-level padding lookup cannot go out of
            // range; for example, 45 becomes 30 and -3 becomes 0.
            set { leftMarginWidth = Math.Min(padding.Length - 1, Math.Max(0, value)); }
        }

        /// <summary>
        /// Copies data formatter and all of its settings
        /// </summary>
        /// <returns>A copy of this data formatter</returns>
        public override DataFormatter Copy()
        {
            // The new instance starts with the constructor's defaults, which the assignments below
            // overwrite with this instance's settings.
            TreeDataFormatter df = new TreeDataFormatter();

            foreach (TypeFormatter tf in TypeFormatters)
            {
                // The copy gets the result of each type formatter's Copy rather than the same
                // TypeFormatter instance.
                df.AddTypeFormatter(tf.Copy());
            }
            df.m_dateTimeFormat = this.m_dateTimeFormat;
            df.m_decimalFormat = this.m_decimalFormat;
            df.m_doubleFormat = this.m_doubleFormat;
            df.m_falseValue = this.m_falseValue;
            df.m_floatFormat = this.m_floatFormat;
            df.m_integerFormat = this.m_integerFormat;
            df.m_isKeySortingEnabled = this.m_isKeySortingEnabled;
            df.m_isListSortingEnabled = this.m_isListSortingEnabled;
            df.leftMarginWidth = this.leftMarginWidth;
            df.m_longFormat = this.m_longFormat;
            df.m_trueValue = this.m_trueValue;
            df.prefix = this.prefix;
            df.suffix = this.suffix;

            return df;
        }

        /// <summary>
        /// Formats an object using the rules established in the process TypeFormatters method
        /// </summary>
        /// <param name="o">The object to serialize</param>
        /// <returns>The serialized object</returns>
        public override string Format(object o)
        {
            // 128 is only an initial capacity; the builder grows as needed.
            StringBuilder sb = new StringBuilder(128);
            Format(o, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Formats an object using the rules established in the process TypeFormatters method
        /// </summary>
        /// <param name="o">The object to serialize</param>
        /// <param name="sb">The string builder that accumulates the serialized object</param>
        public override void Format(object o, StringBuilder sb)
        {
            ArrayList stack;

            // A null root appends nothing. A null nested inside a collection is written as NULL by
            // the recursive overload.
            if (o == null)
            {
                return;
            }
            // A fresh stack per call keeps levels from separate Format calls apart. MaximumDepth +
            // 2 is only a capacity hint.
            stack = new ArrayList(MaximumDepth + 2);
            // Root call, neither a terminator nor a dictionary value, so the recursive method
            // writes the left margin instead of a prefix.
            Format(o, sb, stack, false, false);
        }

        /// <summary>
        /// Formats the line prefix for the current line. The prefixes form a vertical tree link from one element to the next
        /// </summary>
        /// <param name="sb">The string builder that accumulates the output from the formatter</param>
        /// <param name="stack">The accessor stack</param>
        /// <param name="isTerminator">Whether the element to format is the last element in any list, array, enumerable, or dictionary</param>
        /// <returns>The new alignment offset for the lines for list, array, enumerable, and dictionary types</returns>
        int FormatPrefix(StringBuilder sb, ArrayList stack, bool isTerminator)
        {
            // Tracks the column just past the last character this method wrote, so each node's
            // padding is its Position minus this value.
            int alignment = 0;
            int i;
            StackNode node;
            int pad;
            string spaces;

            // Walks from the outermost level inward, writing spaces up to each node's Position and
            // then one link character. For example, nodes at positions 1 and 4 with isTerminator
            // false give " |" (alignment becomes 2), then "  |" (pad 2), for " |  |" and a return
            // value of 5.
            for (i = 0; i < stack.Count; i++)
            {
                node = (StackNode)stack[i];
                // Requires positions to grow by at least one column per level. Every push in
                // Format places its node at least one column past where the parent's prefix ends,
                // so pad is never negative.
                pad = node.Position - alignment;
                // Widths beyond the cached table are built on demand instead of indexed.
                if (pad > padding.Length - 1)
                {
                    spaces = BLANK_STRING.PadLeft(pad, SPACE_CHAR);
                }
                else
                {
                    spaces = padding[pad];
                }
                sb.Append(spaces);
                // Outer levels draw '|' while they still have elements to come and a blank once
                // their last element has started, so a finished column stops.
                if (i < stack.Count - 1)
                {
                    if (node.IsAtEnd)
                    {
                        sb.Append(SPACE_CHAR);
                    }
                    else
                    {
                        sb.Append(VERTICAL_LINK_CHAR);
                    }
                }
                else
                {
                    // The innermost level marks the current element itself: '+' for its last
                    // element, '|' otherwise.
                    if (isTerminator)
                    {
                        sb.Append(TERMINATOR_CHAR);
                    }
                    else
                    {
                        sb.Append(VERTICAL_LINK_CHAR);
                    }
                }
                // The next level's padding is measured from just past this link character.
                alignment = node.Position + 1;
            }
            // The returned column lies just past the innermost link. The caller places nested
            // markers (listPosition + 2) and dictionary entry columns relative to it.
            return alignment;
        }

        /// <summary>
        /// Internal recursive method for formatting a TreeData structure
        /// </summary>
        /// <param name="data">The item to format</param>
        /// <param name="sb">The string builder for accumulating the formatted output</param>
        /// <param name="stack">The accessor stack</param>
        /// <param name="isTerminator">Whether the item is the last item in any map or list (applies to arrays, enumerables, and dictionaries)</param>
        /// <param name="isDictionaryValue">Whether the item is a dictionary value. If it is a dictionary value, the normal additional formatting is suppressed</param>
        void Format(object data,
                    StringBuilder sb,
                    ArrayList stack,
                    bool isTerminator,
                    bool isDictionaryValue)
        {
            bool childIsTerminator;
            int childAlignment;
            IDictionary dictionary;
            int i;
            object [] keys;
            int keyMarginWidth;
            int listPosition; // This is only for arrays, enumerables, and dictionaries
            int numberOfElements;
            TypeFormatter formatter;
            Type t;
            string format;
            DateTime dt;
            bool isPassThroughRequested;
            int year;
            TimeSpan ts;
            StackNode node;
            object [] elements;
            object key;
            object value;
            int j;
            StackNode currentNode;

            // Stays -1 for a dictionary value. Such a value continues its key's line, and any node
            // for its elements is pushed by the dictionary loop instead.
            listPosition = -1; // This is only for arrays, enumerables, and dictionaries

            // An empty stack means the root. Only the left margin is written, and a root
            // collection's node goes one column beyond it.
            if (stack.Count == 0)
            {
                sb.Append(padding[leftMarginWidth]);
                listPosition = leftMarginWidth;
            }
            else if (isDictionaryValue == false)
            {
                // Every element line of a list starts here. Dictionary values skip it because they
                // share the line with their key.
                listPosition = FormatPrefix(sb, stack, isTerminator); // Format the vertical tree link for the current line
            }

            // Depth is checked after the prefix, so an elided level still shows its link, followed
            // by " ..." in place of the content.
            if (stack.Count > MaximumDepth)
            {
                sb.Append(SPACE_CHAR).Append(ELLIPSIS);
                return;
            }

            /*
             * Handle a null value (e.g. <code>null</code>)
             */
            if (data == null)
            {
                sb.Append(SPACE_CHAR).Append(NULL_VALUE);
                return;
            }

            t = data.GetType();
            /*
             * Handle primitive types
             */
            if (t.IsPrimitive == true)
            {
                // Nested scalars need a space to separate them from the link character. At the
                // root the margin precedes them, and dictionary values already follow ", ".
                if ((stack.Count > 0) && (isDictionaryValue == false))
                {
                    sb.Append(SPACE_CHAR);
                }

                // The chain compares exact runtime types, so each primitive reads the format field
                // for its width. A null format falls back to plain ToString.
                if (t == BOOLEAN)
                {
                    sb.Append((bool)data == true ? m_trueValue : m_falseValue);
                    return;
                }
                if (t == INT32)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        sb.Append(((int)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == INT64)
                {
                    format = m_longFormat;
                    if (format != null)
                    {
                        sb.Append(((long)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == SINGLE)
                {
                    format = m_floatFormat;
                    if (format != null)
                    {
                        sb.Append(((float)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == DOUBLE)
                {
                    format = m_doubleFormat;
                    if (format != null)
                    {
                        sb.Append(((double)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                // Shorter and unsigned integers share m_integerFormat, while UInt64 below uses
                // m_longFormat.
                if (t == INT16)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        sb.Append(((Int16)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == UINT16)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        sb.Append(((UInt16)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == UINT32)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        sb.Append(((UInt32)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == UINT64)
                {
                    format = m_longFormat;
                    if (format != null)
                    {
                        sb.Append(((UInt64)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == BYTE)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        sb.Append(((byte)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == SBYTE)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        sb.Append(((sbyte)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                // A char is quoted and escaped exactly like a one-character string.
                if (t == CHAR)
                {
                    sb.Append(QUOTE_CHAR).Append(EscapeString(data.ToString())).Append(QUOTE_CHAR);
                    return;
                }
            }
            else
            {
                /*
                 * Handle string types
                 */
                if (t == STRING)
                {
                    // Strings are tested before the collection branches because string implements
                    // IEnumerable and would otherwise be listed char by char.
                    if ((stack.Count > 0) && (isDictionaryValue == false))
                    {
                        sb.Append(SPACE_CHAR);
                    }
                    sb.Append(QUOTE_CHAR).Append(EscapeString((String)data)).Append(QUOTE_CHAR);
                    return;
                }
                /*
                 * Handle date time types
                 */
                if (t == DATE_TIME)
                {
                    if ((stack.Count > 0) && (isDictionaryValue == false))
                    {
                        sb.Append(SPACE_CHAR);
                    }
                    // Dates are wrapped in apostrophes, which is why EscapeDateTime escapes
                    // apostrophes rather than double quotes.
                    sb.Append(APOSTROPHE_CHAR);
                    format = m_dateTimeFormat;
                    if (format != null)
                    {
                        // The formatted text is escaped because a custom format can contain
                        // literal backslashes, apostrophes or line breaks.
                        sb.Append(EscapeDateTime(((DateTime)data).ToString(format)));
                    }
                    else
                    {
                        // Without a format, the date is assembled from the lookup tables and
                        // closed with GetLocalTimeZone for its month and day. A year at or beyond
                        // yearStrings.Length is written as a plain number.
                        dt = (DateTime)data;
                        year = dt.Year;
                        if (year < yearStrings.Length)
                        {
                            sb.Append(yearStrings[year]).Append(HYPHEN_CHAR);
                        }
                        else
                        {
                            sb.Append(year).Append(HYPHEN_CHAR);
                        }
                        sb.Append(dateStrings[dt.Month]).Append(HYPHEN_CHAR);
                        sb.Append(dateStrings[dt.Day]).Append(SPACE_CHAR);
                        sb.Append(dateStrings[dt.Hour]).Append(COLON_CHAR);
                        sb.Append(dateStrings[dt.Minute]).Append(COLON_CHAR);
                        sb.Append(dateStrings[dt.Second]).Append(PERIOD_CHAR);
                        sb.Append(millisecondStrings[dt.Millisecond]);
                        sb.Append(GetLocalTimeZone(dt.Month, dt.Day));
                    }
                    sb.Append(APOSTROPHE_CHAR);
                    return;
                }
                if (t == DECIMAL)
                {
                    if ((stack.Count > 0) && (isDictionaryValue == false))
                    {
                        sb.Append(SPACE_CHAR);
                    }
                    format = m_decimalFormat;
                    if (format != null)
                    {
                        sb.Append(((decimal)data).ToString(format));
                    }
                    else
                    {
                        sb.Append(data.ToString());
                    }
                    return;
                }
                if (t == TIMESPAN)
                {
                    if ((stack.Count > 0) && (isDictionaryValue == false))
                    {
                        sb.Append(SPACE_CHAR);
                    }
                    sb.Append(APOSTROPHE_CHAR);
                    // Builds a duration of the form P<days>DT<hours>H<minutes>M<seconds>S; for
                    // example, new TimeSpan(1, 2, 3, 4) gives 'P1DT2H3M4S'. A fractional second is
                    // added only when the millisecond component is positive.
                    ts = (TimeSpan)data;
                    sb.Append(P_CHAR);
                    sb.Append(ts.Days).Append(DT);
                    sb.Append(ts.Hours).Append(H_CHAR);
                    sb.Append(ts.Minutes).Append(M_CHAR);
                    sb.Append(ts.Seconds);
                    if (ts.Milliseconds > 0)
                    {
                        sb.Append(PERIOD_CHAR).Append(millisecondStrings[ts.Milliseconds]);
                    }
                    sb.Append(S_CHAR);
                    sb.Append(APOSTROPHE_CHAR);
                    return;
                }
                /*
                 * Handle arrays
                 */
                if (t.IsArray == true)
                {
                    // Arrays are tested before the IDictionary and IEnumerable branches because
                    // every array implements IEnumerable. For a dictionary value, the marker has
                    // already been written and the node pushed by the caller, so this level only
                    // writes elements.
                    if (isDictionaryValue == false)
                    {
                        if (stack.Count > 0)
                        {
                            // The new node sits two columns past the prefix, under the marker's
                            // 'L'. For example, a prefix " |" returns 2, so " |-<L>" is written
                            // and the node gets position 4.
                            sb.Append(HORIZONTAL_LINK_CHAR).Append(LIST_MARKER).Append(NEW_LINE);
                            stack.Add(new StackNode(listPosition + 2, false));

                        }
                        else
                        {
                            sb.Append(LIST_MARKER).Append(NEW_LINE);
                            // A root list puts its marker right after the margin, and its
                            // children's links one column past the margin.
                            stack.Add(new StackNode(listPosition + 1, false));
                        }
                    }
                    // The top node belongs to this array, whether it was pushed just above or by
                    // the dictionary loop.
                    node = (StackNode)stack[stack.Count - 1];
                    {
                        Array arr;

                        arr = (Array)data;
                        if (m_isListSortingEnabled == true)
                        {
                            // Sort returns the elements as a new array, and they are written in
                            // that array's order.
                            elements = Sort(arr);
                            if (elements.Length > 0)
                            {
                                // The first, middle and last elements are written separately. A
                                // line break precedes every element after the first, and IsAtEnd
                                // is set before the last so its nested lines draw blanks here
                                // while its own line gets '+'.
                                if (elements.Length == 1)
                                {
                                    node.IsAtEnd = true;
                                    Format(elements[0], sb, stack, true, false);
                                }
                                else
                                {
                                    Format(elements[0], sb, stack, false, false);
                                    for (i = 1; i < elements.Length - 1; i++)
                                    {
                                        sb.Append(NEW_LINE);
                                        Format(elements[i], sb, stack, false, false);
                                    }
                                    node.IsAtEnd = true;
                                    sb.Append(NEW_LINE);
                                    Format(elements[elements.Length - 1], sb, stack, true, false);
                                }
                            }
                        }
                        else
                        {
                            // With zero elements, only the marker line is written.
                            if (arr.Length > 0)
                            {
                                // As in the sorted path, a single element is the last one, so
                                // the level is marked at its end before it is formatted.
                                if (arr.Length == 1)
                                {
                                    node.IsAtEnd = true;
                                    Format(arr.GetValue(0), sb, stack, true, false);
                                }
                                else
                                {
                                    Format(arr.GetValue(0), sb, stack, false, false);
                                    for (i = 1; i < arr.Length - 1; i++)
                                    {
                                        sb.Append(NEW_LINE);
                                        Format(arr.GetValue(i), sb, stack, false, false);
                                    }
                                    node.IsAtEnd = true;
                                    sb.Append(NEW_LINE);
                                    Format(arr.GetValue(arr.Length - 1), sb, stack, true, false);
                                }
                            }
                        }
                        // Only a node pushed here is popped here. Nodes pushed for dictionary
                        // values are popped by the dictionary loop after this call returns.
                        if (isDictionaryValue == false)
                        {
                            stack.RemoveAt(stack.Count - 1);
                        }
                    }
                    return;
                }
                /*
                 * Handle dictionaries/hash tables
                 */
                if (data is IDictionary)
                {
                    // Same marker and push rules as the array branch, using the map marker.
                    if (isDictionaryValue == false)
                    {
                        if (stack.Count > 0)
                        {
                            sb.Append(HORIZONTAL_LINK_CHAR).Append(MAP_MARKER).Append(NEW_LINE);
                            stack.Add(new StackNode(listPosition + 2, false));
                        }
                        else
                        {
                            sb.Append(MAP_MARKER).Append(NEW_LINE);
                            stack.Add(new StackNode(listPosition + 1, false));
                        }
                    }
                    {
                        dictionary = (IDictionary)data;
                        // Keys are fetched once up front, and each value is then looked up by its
                        // key.
                        if (m_isKeySortingEnabled == true)
                        {
                            keys = SortKeys(dictionary);
                        }
                        else
                        {
                            keys = GetKeys(dictionary);
                        }
                        // For a nested map this is the node pushed above. For a map that is itself
                        // a dictionary value, it is the node the parent loop pushed at
                        // childAlignment.
                        currentNode = (StackNode)stack[stack.Count - 1];
                        for (i = 0; i < keys.Length; i++)
                        {

                            key = keys[i];
                            value = dictionary[key];

                            // Line breaks go only between entries, leaving the last entry's line
                            // open for the caller.
                            if (i > 0)
                            {
                                sb.Append(NEW_LINE);
                            }
                            childIsTerminator = ((i == keys.Length - 1) ? true : false);
                            // Updated per entry, false until the last key. The prefixes of a
                            // nested value's lines therefore show whether more entries of this map
                            // follow.
                            currentNode.IsAtEnd = childIsTerminator;
                            // Column for a nested value's links: prefix end, plus one, plus the
                            // key width and the four characters of " (" and ", ". For example,
                            // with a prefix ending at 2 and a key written as "k2" (4 chars) the
                            // result is 2+1+4+4 = 11. The pair spans columns 2-9 and the marker
                            // starts at 10, so links fall under its 'L' or 'M'.
                            childAlignment = FormatPrefix(sb, stack, childIsTerminator)
                                             + 1;
                            sb.Append(SPACE_CHAR).Append(OPEN_PARENTHESIS_CHAR);
                            // The returned width is the written length, which can exceed the raw
                            // key when escaping or quoting adds characters.
                            keyMarginWidth = FormatDictionaryKey(key, sb);
                            sb.Append(COMMA_CHAR).Append(SPACE_CHAR);
                            childAlignment += keyMarginWidth + 4;
                            // A string value is checked first because string is also IEnumerable.
                            if (value is string)
                            {
                                // The dictionary-value flag suppresses the prefix and the leading
                                // space, so the value continues the key's line.
                                Format(value, sb, stack, childIsTerminator, true);
                                sb.Append(CLOSE_PARENTHESIS_CHAR);
                            }
                            else if (value is Array)
                            {
                                // A collection value closes the pair on the marker line and pushes
                                // a node for its elements at childAlignment. It pops the node
                                // afterwards, because the recursive call does not push for
                                // dictionary values.
                                sb.Append(LIST_MARKER).Append(CLOSE_PARENTHESIS_CHAR).Append(NEW_LINE);
                                stack.Add(new StackNode(childAlignment, false));
                                Format(value, sb, stack, childIsTerminator, true);
                                stack.RemoveAt(stack.Count - 1);
                            }
                            else if (value is IDictionary)
                            {
                                sb.Append(MAP_MARKER).Append(CLOSE_PARENTHESIS_CHAR).Append(NEW_LINE);
                                stack.Add(new StackNode(childAlignment, false));
                                Format(value, sb, stack, childIsTerminator, true);
                                stack.RemoveAt(stack.Count - 1);
                            }
                            else if (value is IEnumerable)
                            {
                                sb.Append(LIST_MARKER).Append(CLOSE_PARENTHESIS_CHAR).Append(NEW_LINE);
                                stack.Add(new StackNode(childAlignment, false));
                                Format(value, sb, stack, childIsTerminator, true);
                                stack.RemoveAt(stack.Count - 1);
                            }
                            else
                            {
                                // Scalars and plain objects are written inline and the pair is
                                // closed on the same line.
                                Format(value, sb, stack, childIsTerminator, true);
                                sb.Append(CLOSE_PARENTHESIS_CHAR);
                            }
                        }
                        // Pops the node this map pushed for itself; a map that is a dictionary
                        // value leaves popping to its caller.
                        if (isDictionaryValue == false)
                        {
                            stack.RemoveAt(stack.Count - 1);
                        }
                    }
                    return;
                    /*
                     * Handle IEnumerable
                     */
                }
                else if (data is IEnumerable)
                {
                    // Same shape as the array branch, but the elements come from Sort or
                    // GetElements over the enumerable.
                    if (isDictionaryValue == false)
                    {
                        if (stack.Count > 0)
                        {
                            sb.Append(HORIZONTAL_LINK_CHAR).Append(LIST_MARKER).Append(NEW_LINE);
                            stack.Add(new StackNode(listPosition + 2, false));
                        }
                        else
                        {
                            sb.Append(LIST_MARKER).Append(NEW_LINE);
                            stack.Add(new StackNode(listPosition + 1, false));
                        }
                    }
                    node = (StackNode)stack[stack.Count - 1];
                    if (m_isListSortingEnabled == true)
                    {
                        elements = Sort((IEnumerable)data);
                    }
                    else
                    {
                        elements = GetElements((IEnumerable)data);
                    }
                    if (elements.Length > 0)
                    {
                        numberOfElements = elements.Length;
                        if (numberOfElements == 1)
                        {
                            node.IsAtEnd = true;
                            Format(elements[0], sb, stack, true, false);
                        }
                        else
                        {
                            Format(elements[0], sb, stack, false, false);
                            for (j = 1; j < elements.Length - 1; j++)
                            {
                                sb.Append(NEW_LINE);
                                Format(elements[j], sb, stack, false, false);
                            }
                            sb.Append(NEW_LINE);
                            // IsAtEnd is set before the last element, so its nested lines leave
                            // this column blank.
                            node.IsAtEnd = true;
                            Format(elements[elements.Length - 1], sb, stack, true, false);
                        }
                    }
                    if (isDictionaryValue == false)
                    {
                        stack.RemoveAt(stack.Count - 1);
                    }
                    return;
                }
                /*
                 * Handle plain objects
                 */
                if ((stack.Count > 0) && (isDictionaryValue == false))
                {
                    // Plain objects get the same separating space as scalars.
                    sb.Append(SPACE_CHAR);
                }
                // A registered type formatter takes precedence over ToString.
                formatter = GetTypeFormatter(t);
                if (formatter != null)
                {
                    isPassThroughRequested = formatter.IsPassThroughRequested;
                    // Pass-through output is appended raw, unquoted and unescaped. Otherwise the
                    // formatter's text is quoted and escaped like a string.
                    if (isPassThroughRequested == true)
                    {
                        sb.Append(formatter.Format(data));
                    }
                    else
                    {
                        sb.Append(QUOTE_CHAR).Append(EscapeString(formatter.Format(data))).Append(QUOTE_CHAR);
                    }
                    return;
                }
                // Types with no formatter fall back to their ToString text as a quoted, escaped
                // string.
                sb.Append(QUOTE_CHAR).Append(EscapeString(data.ToString())).Append(QUOTE_CHAR);
            }
            return;
        }

        /// <summary>
        /// Internal formatting of dictionary keys
        /// </summary>
        /// <param name="data">The key to format</param>
        /// <param name="sb">The string builder that accumulates the output</param>
        /// <returns>The number of characters appended for the key</returns>
        int FormatDictionaryKey(object data,
                                StringBuilder sb)
        {
            Type t;
            TypeFormatter formatter;
            string format;
            string s;
            bool isPassThroughRequested;
            DateTime dt;
            int year;
            TimeSpan ts;
            StringBuilder ctsb;

            // Follows the scalar rules of Format but never writes a prefix, leading space or line
            // break. Each branch builds the key text first so it can return the exact length
            // appended, which the caller adds into the nested-value column.
            if (data == null)
            {
                sb.Append(NULL_VALUE);
                return NULL_VALUE.Length;
            }

            t = data.GetType();
            if (t.IsPrimitive == true)
            {
                if (t == BOOLEAN)
                {
                    s = (bool)data == true ? m_trueValue : m_falseValue;
                    sb.Append(s);
                    return s.Length;
                }
                if (t == INT32)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        s = ((int)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == INT64)
                {
                    format = m_longFormat;
                    if (format != null)
                    {
                        s = ((long)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == SINGLE)
                {
                    format = m_floatFormat;
                    if (format != null)
                    {
                        s = ((float)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == DOUBLE)
                {
                    format = m_doubleFormat;
                    if (format != null)
                    {
                        s = ((double)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == INT16)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        s = ((Int16)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == UINT16)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        s = ((UInt16)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == UINT32)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        s = ((UInt32)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == UINT64)
                {
                    format = m_longFormat;
                    if (format != null)
                    {
                        s = ((UInt64)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == BYTE)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        s = ((byte)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == SBYTE)
                {
                    format = m_integerFormat;
                    if (format != null)
                    {
                        s = ((sbyte)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == CHAR)
                {
                    s = QUOTE_CHAR + EscapeString(data.ToString()) + QUOTE_CHAR;
                    sb.Append(s);
                    return s.Length;
                }
                return 0;
            }
            else
            {
                if (t == STRING)
                {
                    s = QUOTE_CHAR + EscapeString((String)data) + QUOTE_CHAR;
                    sb.Append(s);
                    return s.Length;
                }
                if (t == DATE_TIME)
                {
                    // Dates and time spans are built in a separate builder so the full
                    // apostrophe-wrapped text can be measured before it is appended.
                    ctsb = new StringBuilder(35);
                    ctsb.Append(APOSTROPHE_CHAR);
                    format = m_dateTimeFormat;
                    if (format != null)
                    {
                        ctsb.Append(EscapeDateTime(((DateTime)data).ToString(format)));
                    }
                    else
                    {
                        dt = (DateTime)data;
                        year = dt.Year;
                        if (year < yearStrings.Length)
                        {
                            ctsb.Append(yearStrings[year]).Append(HYPHEN_CHAR);
                        }
                        else
                        {
                            ctsb.Append(year).Append(HYPHEN_CHAR);
                        }
                        ctsb.Append(dateStrings[dt.Month]).Append(HYPHEN_CHAR);
                        ctsb.Append(dateStrings[dt.Day]).Append(SPACE_CHAR);
                        ctsb.Append(dateStrings[dt.Hour]).Append(COLON_CHAR);
                        ctsb.Append(dateStrings[dt.Minute]).Append(COLON_CHAR);
                        ctsb.Append(dateStrings[dt.Second]).Append(PERIOD_CHAR);
                        ctsb.Append(millisecondStrings[dt.Millisecond]);
                        ctsb.Append(GetLocalTimeZone(dt.Month, dt.Day));
                    }
                    ctsb.Append(APOSTROPHE_CHAR);
                    s = ctsb.ToString();
                    sb.Append(s);
                    return s.Length;
                }
                if (t == DECIMAL)
                {
                    format = m_decimalFormat;
                    if (format != null)
                    {
                        s = ((decimal)data).ToString(format);
                    }
                    else
                    {
                        s = data.ToString();
                    }
                    sb.Append(s);
                    return s.Length;
                }
                if (t == TIMESPAN)
                {
                    ctsb = new StringBuilder(25);
                    ctsb.Append(APOSTROPHE_CHAR);
                    ts = (TimeSpan)data;
                    ctsb.Append(P_CHAR);
                    ctsb.Append(ts.Days).Append(DT);
                    ctsb.Append(ts.Hours).Append(H_CHAR);
                    ctsb.Append(ts.Minutes).Append(M_CHAR);
                    ctsb.Append(ts.Seconds);
                    if (ts.Milliseconds > 0)
                    {
                        ctsb.Append(PERIOD_CHAR).Append(millisecondStrings[ts.Milliseconds]);
                    }
                    ctsb.Append(S_CHAR);
                    ctsb.Append(APOSTROPHE_CHAR);
                    s = ctsb.ToString();
                    sb.Append(s);
                    return s.Length;
                }
                /*
                 * Handle arrays
                 */
                if (t.IsArray == true)
                {
                    // Collection keys are shown by their marker only; their elements are not
                    // written.
                    sb.Append(LIST_MARKER);
                    return LIST_MARKER.Length;
                }
                /*
                 * Handle dictionaries/hash tables
                 */
                if (data is IDictionary)
                {
                    sb.Append(MAP_MARKER);
                    return MAP_MARKER.Length;
                    /*
                     * Handle IEnumerable
                     */
                }
                else if (data is IEnumerable)
                {
                    sb.Append(LIST_MARKER);
                    return LIST_MARKER.Length;
                }
                formatter = GetTypeFormatter(t);
                if (formatter != null)
                {
                    // A pass-through key is appended raw, and its raw length is what the caller
                    // aligns against.
                    isPassThroughRequested = formatter.IsPassThroughRequested;
                    if (isPassThroughRequested == true)
                    {
                        s = formatter.Format(data);
                    }
                    else
                    {
                        // Formatter output is quoted and escaped, as in Format.
                        s = QUOTE_CHAR + EscapeString(formatter.Format(data)) + QUOTE_CHAR;
                    }
                    sb.Append(s);
                    return s.Length;
                }
            }
            // Reached for non-primitive keys that have no type formatter.
            s = QUOTE_CHAR + EscapeString(data.ToString()) + QUOTE_CHAR;
            sb.Append(s);
            return s.Length;
        }

        /// <summary>
        /// Escapes text that will sit inside apostrophes: backslash first, then apostrophe, then
        /// line feed. Backslash goes first so the backslashes added by the later passes are not
        /// doubled; for example, a'b becomes a\'b, whereas a backslash pass run afterwards would
        /// turn it into a\\'b.
        /// </summary>
        static string EscapeDateTime(string s)
        {
            if (s.IndexOf(BACKSLASH_CHAR) >= 0)
            {
                s = s.Replace(BACKSLASH, BACKSLASH_ESCAPE);
            }
            if (s.IndexOf(APOSTROPHE_CHAR) >= 0)
            {
                s = s.Replace(APOSTROPHE, APOSTROPHE_ESCAPE);
            }
            if (s.IndexOf(NEW_LINE_CHAR) >= 0)
            {
                s = s.Replace(NEW_LINE_VALUE, NEW_LINE_ESCAPE);
            }
            return s;
        }

        /// <summary>
        /// Same order as EscapeDateTime but for double-quoted text, so a"b becomes a\"b. The
        /// IndexOf checks skip Replace when nothing needs escaping.
        /// </summary>
        static string EscapeString(string s)
        {
            if (s == null)
            {
                // Null passes through unchanged.
                return null;
            }
            if (s.IndexOf(BACKSLASH_CHAR) >= 0)
            {
                s = s.Replace(BACKSLASH, BACKSLASH_ESCAPE);
            }
            if (s.IndexOf(QUOTE_CHAR) >= 0)
            {
                s = s.Replace(QUOTE, QUOTE_ESCAPE);
            }
            if (s.IndexOf(NEW_LINE_CHAR) >= 0)
            {
                s = s.Replace(NEW_LINE_VALUE, NEW_LINE_ESCAPE);
            }
            return s;
        }

        /// <summary>
        /// One entry per open list or map level, holding the column of that level's link character
        /// and whether its last element has started. FormatPrefix reads every entry to draw each
        /// line's links.
        /// </summary>
        class StackNode
        {
            /// <summary>
            /// Absolute column, counted from the line start including the left margin, where this
            /// level's link or terminator is drawn.
            /// </summary>
            public int Position;
            /// <summary>
            /// Set before the level's last element or entry is written. From then on, deeper lines
            /// draw a blank in this column instead of a link.
            /// </summary>
            public bool IsAtEnd;

            StackNode()
            {
                // Do nothing
            }

            public StackNode(int position,
                             bool isAtEnd)
            {
                Position = position;
                IsAtEnd = isAtEnd;
            }
        }
    }
}
