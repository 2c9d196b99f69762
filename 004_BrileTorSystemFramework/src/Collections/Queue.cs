namespace BrileTor.SystemFramework.Collections {
    public abstract class Queue {
        protected bool m_isOpen = true;
        protected int m_count = 0;
        protected bool m_isNullAllowed = false;

        protected object monitor = new object();

        /// <summary>
        /// One shared empty array is returned for every empty RemoveAll, so callers must not rely
        /// on getting a distinct instance.
        /// </summary>
        private static object[] EMPTY_OBJECT_ARRAY = new object[0];

        protected Queue() {
        }

        /// <summary>
        /// Adds an object to the tail of the Queue.
        /// </summary>
        public abstract void Add(object _object);

        /// <summary>
        /// Peek the head of the queue.  Blocks indefinitely until the
        /// an object is added to the queue.
        /// </summary>
        public abstract object Peek();

        /// <summary>
        /// Peek the head of the queue.  Blocks until the specified number of 
        /// milliseconds has elapsed or an object is added to the queue.
        /// </summary>
        /// <param name="_millisecondsTimeout">The number of milliseconds to block for an object</param>
        /// <returns>null if timed out, otherwise object</returns>
        public abstract object Peek(int _millisecondsTimeout);

        /// <summary>
        /// Removes and returns the object at the head of the queue.
        /// Blocks indefinitely until an object is added to the queue.
        /// </summary>
        public abstract object Remove();

        /// <summary>
        /// Removes and returns the object at the head of the queue.
        /// Blocks until the specified number of milliseconds has
        /// elapsed or an ojbect is added to the queue.
        /// </summary>
        /// <param name="_millisecondsTimeout">The number of milliseconds to block for an object</param>
        /// <returns>null if timed out, otherwise object</returns>
        public abstract object Remove(int _millisecondsTimeout);

        /// <summary>
        /// The lock is held for the whole drain, so no Add or Remove from another thread
        /// interleaves. The monitor is reentrant, so the nested Remove calls can take it again. The
        /// count is read once, and exactly that many items are removed.
        /// </summary>
        public virtual object[] RemoveAll() {
            object[] array;
            int i;

	    lock (monitor) {
                if (m_count == 0) {
                    return EMPTY_OBJECT_ARRAY;
                } else {
                    array = new object[m_count];

                    for (i = 0; i < array.Length; i++) {
                        array[i] = Remove();
                    }
                    
                    return array;
                }
            }
        }

        /// <summary>
        ///   Overrides the default close behaivor such that any threads 
        ///   that are currently blocked are released as if the queue was
        ///   not closed.
        /// </summary>
        public void ReleaseWaitingThreads() {
            bool isOpen;
	    lock (monitor) {
                // Holding the lock across Close and the restore keeps other threads from seeing
                // the temporary closed state.
                isOpen = m_isOpen;    
                Close();
                m_isOpen = isOpen;
	    }
        }
        
        /// <summary>
        /// Closes the queue.
        /// </summary>
        public abstract void Close();
       
        /// <summary>
        /// Opens the queue.
        /// </summary>
        public virtual void Open() {
	    lock (monitor) {
                m_isOpen = true;
	    }
        }
        
        public bool IsOpen {
            get {
                bool isOpen;

		// Reads are taken under the monitor so they see values written by other threads under the
		// same lock.
		lock (monitor) {
		    isOpen = m_isOpen;
		}
        
		return isOpen;
	    }
        }

        public int Count {
            get {
		int count;

		lock (monitor) {
		    count = m_count;
		}
        
		return count;
	    }
        }
        
        /// <summary>
        /// Removes all of the objects from the queue.
        /// </summary>
        public abstract void Clear();

        public bool IsNullAllowed {
            get { 
               bool isNullAllowed;

               lock (monitor) {
                   isNullAllowed = m_isNullAllowed;
               }
        
               return isNullAllowed;
            }
    
            set { 
                  lock (monitor) {
                      m_isNullAllowed = value;
                 }
             }
        }
    }
}
