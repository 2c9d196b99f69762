/*
 * Base for formatters that turn objects of one SupportedType into text. Subclasses supply
 * Format(object), and by default the StringBuilder overload appends that string. Each instance
 * carries a non-null output encoding, UTF-8 unless changed, and can be bound to a single
 * DataFormatter.
 */
using System;
using System.Text;

namespace BrileTor.SystemFramework.Logging
{
    public abstract class TypeFormatter
    {
        private DataFormatter dataFormatter = null;

        public abstract Type SupportedType
        {
            get;
        }

        public abstract string SupportedTypeDescriptor
        {
            get;
        }

        public abstract string Format(object o);

        /// <summary>
        /// Subclasses can override this to write straight into the builder instead of making an
        /// intermediate string.
        /// </summary>
        public virtual void Format(object o, StringBuilder sb)
        {
            sb.Append(Format(o));
        }

        public abstract bool IsPassThroughRequested
        {
            get;
        }

        /// <summary>
        /// The setter refuses null, so this field is never null.
        /// </summary>
        protected Encoding m_encoding = Encoding.UTF8;

        public Encoding Encoding
        {
            get { return m_encoding; }
            set
            {
                if(value == null)
                    throw new ArgumentNullException();
                m_encoding = value;
            }
        }

        /// <summary>
        /// Write-only and set once: null is ignored, and any second non-null value, even the same
        /// instance, throws InvalidOperationException.
        /// </summary>
        public DataFormatter DataFormatter
        {
            set
            { 
                lock(this)
                {
                    if(value == null)
                        return;
                    if(dataFormatter != null)
                        throw new InvalidOperationException("A TypeFormatter instance can only be used with one data formatter");
                    dataFormatter = value;
                }
            }
        }

        public abstract TypeFormatter Copy();

        protected TypeFormatter()
        {
        }
    }
}
