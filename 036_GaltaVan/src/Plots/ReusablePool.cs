/*
 * Pool that hands out items in order through Next, creating a new one with CreateItem only when
 * the cursor has passed the end. Rewind resets the cursor so the same objects are reused, while
 * ClearAll drops them. Example: three Next calls, then Rewind, then four Next calls return the
 * same three objects followed by one new one.
 */
using System;
using System.Collections;

namespace Plots
{
    public abstract class ReusablePool
    {
        public object Next()
        {
            if (position < items.Count)
            {
                ArrayList list = items;

                int current = position;
                position = current + 1;

                return list[current];
            }
            else
            {
                object item = this.CreateItem();
                items.Add(item);
                position = items.Count;

                return item;
            }
        }

        protected abstract object CreateItem();

        public void ClearAll()
        {
            items.Clear();
            position = 0;
        }
            
        public void Rewind()
        {
            position = 0;
        }

        public object this[int index]
        {
            get
            {
                return items[index];
            }
        }

        protected ReusablePool()
        {
        }

        public int Position
        {
            get
            {
                return this.position;
            }
        }

        private int position;
        private ArrayList items = new ArrayList();
    }
}
