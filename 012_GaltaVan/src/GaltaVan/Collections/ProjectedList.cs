/*
 * Presents an IList<TIn> as an IList<TOut> by applying projectFunc to each element whenever it is
 * read, searched or enumerated, so no projected values are stored. IndexOf, Contains and Remove
 * project every element in turn and compare it with the item. Add, Insert and the indexer setter
 * throw NotSupportedException, while RemoveAt and Clear go straight to the source list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Collections {
    public class ProjectedList<TIn,TOut> : IList<TOut>  {
        readonly IList<TIn> list;
        readonly Func<TIn,TOut> projectFunc;
        /// <summary>
        /// Default comparer for TOut, used by IndexOf, Contains and Remove to compare each
        /// projected value with the searched item.
        /// </summary>
        readonly EqualityComparer<TOut> comparerInst = EqualityComparer<TOut>.Default;

        public ProjectedList( IList<TIn> list, Func<TIn, TOut> projectFunc ) {
            if( list == null ) {
                throw new ArgumentNullException( "list" );
            }

            if( projectFunc == null ) {
                throw new ArgumentNullException( "projectFunc" );
            }

            this.list = list;
            this.projectFunc = projectFunc;
        }

        public int IndexOf( TOut item ) {
            for( int ii = 0; ii < list.Count; ii++ ) {
                if( comparerInst.Equals( projectFunc( list[ii] ), item ) ) {
                    return ii;
                }
            }

            return -1;
        }

        public void Insert( int index, TOut item ) {
            // There is no inverse of projectFunc, so a TOut value cannot be turned back into a TIn
            // element.
            throw new NotSupportedException();
        }

        public void RemoveAt( int index ) {
            list.RemoveAt( index );
        }

        public TOut this[int index] {
            get {
                return projectFunc( list[index] );
            }
            set {
                throw new NotSupportedException();
            }
        }

        public void Add( TOut item ) {
            throw new NotSupportedException();
        }

        public void Clear() {
            list.Clear();
        }

        public bool Contains( TOut item ) {
            foreach( TIn element in list ) {
                if( comparerInst.Equals( projectFunc( element ), item ) ) {
                    return true;
                }
            }

            return false;
        }

        public void CopyTo( TOut[] array, int arrayIndex ) {
            for( int ii = 0; ii < list.Count; ii++ ) {
                // Writes element ii to slot ii + arrayIndex, so the array needs Count free slots
                // starting at arrayIndex.
                array[ii + arrayIndex] = projectFunc( list[ii] );
            }
        }

        public int Count {
            get { return list.Count; }
        }

        public bool IsReadOnly {
            // Mirrors the source list's flag, but Add, Insert and the indexer setter throw
            // NotSupportedException whatever it reports.
            get { return list.IsReadOnly; }
        }

        public bool Remove( TOut item ) {
            for( int ii = 0; ii < list.Count; ii++ ) {
                if( comparerInst.Equals( projectFunc( list[ii] ), item ) ) {
                    // Removes only the first match: if indexes 1 and 3 both project to item, index
                    // 1 is removed and index 3 stays.
                    RemoveAt( ii );
                    return true;
                }
            }

            return false;
        }

        public IEnumerator<TOut> GetEnumerator() {
            foreach( TIn item in list ) {
                yield return projectFunc( item );
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }
}
