using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility {
	/// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection"]/*' />
	/// <remarks>
	/// The internal storage for the SettingsProviderCollection is kept in
	/// a hashtable. The key used for each class instance is defined by the
	/// class 'SettingsProviderKey'. This layout also guarantees that
	/// duplicate keys will not occur in the table. This provides a more logical way
	/// to manage the Hashtable than the default form inherited from
	/// the CollectionBase class, where duplicate keys can occur since
	/// Hashcodes are not guaranteed to be unique (although in practice
	/// they should be unique).
	/// </remarks>
	[ ComVisible(false) ]
    internal class SettingsProviderCollection : ISettingsProviderCollection, ICollection, IEnumerable
    {
        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.collection"]/*' />
        private  Hashtable  collection;

        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.ICollection.Count"]/*' />
        public virtual int Count{
            get { return collection.Count;   }
        }

        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.ICollection.IsSynchronized"]/*' />
        public virtual bool IsSynchronized
        {
            get { return false; }
        }
        
        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.ICollection.SyncRoot"]/*' />
        public virtual object SyncRoot
        {
            // No synchronisation object is offered; callers sharing the collection across threads
            // must lock on something else.
            get { return null; }
        }

        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.ICollection.CopyTo"]/*' />
        public virtual void CopyTo(Array array, int index){
            // Items are copied in enumerator order, type first and then source, not in insertion
            // order.
            foreach(ISettingsProvider n in this){
                array.SetValue(n, index++);
            }
        }

        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.ISettingsProviderCollection.Add"]/*' />
        public virtual int Add(ISettingsProvider obj){
            //--make sure the object added is valid
            if (obj == null) {
                throw new ArgumentNullException
                    ("obj", "SettingsProviderCollection.Add - Object added must not be 'null'");
            }
            
            // The key comes from the provider's own type and source, so at most one provider per
            // pair can be held.
            SettingsProviderKey key = new SettingsProviderKey(obj);
            // Hashtable.Add throws ArgumentException when a provider for the same type and source
            // is already present; use the indexer to replace one.
            collection.Add(key, obj);
            // The returned value is the key's Id, not a position in the collection.
            return key.Id;
        }

        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.IEnumerable.GetEnumerator"]/*' />
        public virtual IEnumerator GetEnumerator() {
            return new SettingsProviderEnumerator(this);
        }
        
        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.ISettingsProviderCollection.GetEnumerator"]/*' />
        public virtual void Remove(ISettingsProvider obj){
            //--make sure a valid object is being removed
            if (obj != null) {
                // Removal matches by type and source only, so it removes whatever provider holds
                // that pair, even a different instance. A missing pair is a no-op.
                collection.Remove(new SettingsProviderKey(obj));
            } 
        }
        
        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.IEnumerable.GetEnumerator2"]/*' />
		ISettingsProviderEnumerator ISettingsProviderCollection.GetEnumerator() {
			return new SettingsProviderEnumerator(this);
		}
		

		/// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.ISettingsProviderCollection.Indexer_SettingsType_SettingsSource"]/*' />
		public virtual ISettingsProvider this[SettingType settingType, SettingSource settingSource]
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("this[SettingType]", "SettingsProviderCollection this[SettingType, SettingSource] - object must not be 'null'");
                }
                // The type in the indexer must match the provider's own type, otherwise the entry
                // could not be found again through Add or Remove keys. The source is not compared,
                // so a provider can be stored under a source other than its own.
                if (settingType != value.SettingType)
                {
                    throw new ArgumentException(
					String.Format(
						CultureInfo.InvariantCulture,
						"The indexer argument: {0} is not equal to the SettingType: {1} of the specified ISettingsProvider", 
						settingType, value.SettingType));
                }
                
                SettingsUtil.CheckSingleSettingType("SettingsProviderCollection.this[SettingType, SettingSource]", settingType);
                SettingsUtil.CheckSingleSettingSource("SettingsProviderCollection.this[SettingType, SettingSource]", settingSource);
                
                // Assignment replaces any provider already stored for the pair instead of throwing
                // as Add does.
                collection[new SettingsProviderKey(settingType, settingSource)] = value;
            }
            get
            {
                SettingsUtil.CheckSingleSettingType("SettingsProviderCollection.this[SettingType, SettingSource]", settingType);
                SettingsUtil.CheckSingleSettingSource("SettingsProviderCollection.this[SettingType, SettingSource]", settingSource);
                
				// Hashtable returns null for a missing key, so an absent pair yields null instead
				// of an exception; MoveNext relies on this.
				return (ISettingsProvider) collection[new SettingsProviderKey(settingType, settingSource)];
            }
        }

        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderCollection"]/*' />
        public SettingsProviderCollection(){
            collection = new Hashtable();
        }
        
        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderCollection2"]/*' />
        public SettingsProviderCollection(ISettingsProvider[] objs) : this() {
            // Objects are added in order; a null or duplicate entry throws part way, leaving the
            // earlier ones added.
            for (int i = 0; i < objs.Length; i++) {
                Add(objs[i]);
            }
        }

        /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderCollection3"]/*' />
        public SettingsProviderCollection(ArrayList objs) : this() {
            foreach(object obj in objs){
                // Every element is checked as it is reached, so items before a bad element are
                // already added when the exception is thrown.
                if (!(obj is ISettingsProvider)) {
                    throw new InvalidOperationException
                        ("All objects added to SettingsProviderCollection must implement ISettingsProvider");
                }
                Add((ISettingsProvider)obj);
            }
        }

		/// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator"]/*' />
		public class SettingsProviderEnumerator : ISettingsProviderEnumerator, IEnumerator
        {
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.settings"]/*' />
            private SettingsProviderCollection collection;
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.posType"]/*' />
            private SettingType   posType;
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.posSource"]/*' />
            private SettingSource posSource;
            
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.Current"]/*' />
            public object Current {
                get {
                    // Reads through the collection's indexer each time, so a provider replaced or
                    // removed after MoveNext is reflected here.
                    return collection[posType, posSource];
                }
            }

            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.MoveNext"]/*' />
            public bool MoveNext(){
                //--this indicates the end of the enumeration
                if ((posType == SettingType.Last) && 
                    (posSource == SettingSource.Last)) {
                        return false;
                }

                //--This skips the 'None' posType on the first iteration through
                if (posType == SettingType.None){
                    // The walk starts at Domain; provider pairs whose type or source fall outside
                    // the range Domain..Last and Project..Last are never yielded.
                    posType = SettingType.Domain;
                }

                bool finished = false;

                //--This is a loop in case some of the sources/types have not yet been added,
                //  so we need to skip past the next one and keep going, while still guaranteeing
                //  proper ordering of the return values.
                while(!finished) {
                    if (posSource == SettingSource.Last){
                        // We've read all of the sources, now advance to the 
                        //  next settingType
                        posType = (SettingType) ((int)posType << 1);
                        posSource = SettingSource.Project;
                    }
                    else if (posSource == SettingSource.None){
                        //--This skips the 'None' posType on the first iteration through
                        //  This should never be executed more than once.
                        posSource = SettingSource.Project;
                    }
                    else{
                        // move to the next required source
                        posSource = (SettingSource) ((int)posSource << 1);
                    }

                    //--a provider exists at this position, so there is a current item
                    if (collection[posType, posSource] != null) {
                        break;
                    }
                    
                    //--check to see if we're at the end of the provider list;
                    //  this will cause the loop to exit and return 'false'
                    finished = (posType == SettingType.Last) &&
                        (posSource == SettingSource.Last);
                }

                return !finished;
            }
            
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.Reset"]/*' />
            public void Reset() {
                //--Because posType and posSource are guaranteed to be unique 
                //  values, Can safely identify the 'first' posType and posSource
                //  as 'none', then when MoveNext is called the correct first value
                //  can be easily identified.
                
                posType   = SettingType.None;
                // MoveNext turns both None values into the first real position, so after Reset the
                // first item is the lowest stored pair.
                posSource = SettingSource.None;
            }
            
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.Current2"]/*' />
            ISettingsProvider ISettingsProviderEnumerator.Current {
                get {
                    return collection[posType, posSource];
                }
            }

            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderEnumerator.SettingsProviderEnumerator"]/*' />
            internal SettingsProviderEnumerator(SettingsProviderCollection collection){
                // The enumerator holds a live reference and has no change check, so edits made
                // during enumeration can change what is visited.
                this.collection = collection;
            }
        }

		/// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderKey"]/*' />
		public class SettingsProviderKey {
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderKey.SettingType"]/*' />
            public  SettingType  SettingType;
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderKey.SettingSource"]/*' />
            public  SettingSource SettingSource;

            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderKey.Object.Equals"]/*' />
            public override bool Equals(Object obj) {   
                if (obj == null) {
                   return false;
                }
                    
                // Exact type comparison means a derived key type never compares equal, even with
                // the same pair.
                if (obj.GetType() != typeof(SettingsProviderCollection.SettingsProviderKey)) {
                    return false;
                }
                        
                SettingsProviderCollection.SettingsProviderKey key;
                key = (SettingsProviderCollection.SettingsProviderKey) obj;

                return (key.SettingType == this.SettingType) &&
                    (key.SettingSource == this.SettingSource);
            }
         
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderKey.Object.GetHashCode"]/*' />
            public override int GetHashCode() {
                // Equal keys have equal Ids, which is all Hashtable requires; any collision
                // between different pairs is settled by Equals.
                return Id;
            }

            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderKey.Id"]/*' />
            public int Id{
                get {
                    // Source plus type times 65. For example, source 2 with type 4 gives 2 + 260 =
                    // 262.
                    return ((int)this.SettingSource + ((int)this.SettingType * 65));
                }
            }

            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderKey.SettingsProviderKey"]/*' />
            public SettingsProviderKey(SettingType settingType, SettingSource settingSource){
                this.SettingType = settingType;
                this.SettingSource = settingSource;
            }

            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderKey.SettingsProviderKey2"]/*' />
            public SettingsProviderKey(SettingType settingType){
                this.SettingType = settingType;
                // This key always carries SettingSource.None, so it only finds providers stored
                // under None.
                this.SettingSource = SettingSource.None;
            }
            
            /// <include file='doc\SettingsProviderCollection.uex' path='docs/doc[@for="SettingsProviderCollection.SettingsProviderKey.SettingsProviderKey3"]/*' />
            public SettingsProviderKey(ISettingsProvider provider){
                this.SettingType   = provider.SettingType;
                this.SettingSource = provider.SettingSource;
            }
        }
    }
}
