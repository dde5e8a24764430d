// !!! GENERATED FILE -- DO NOT EDIT !!!

using System;
using System.Collections;

namespace NLog.Conditions
{
    /// <summary>
    /// Strongly-typed collection of <see cref="ConditionExpression"/> objects.
    /// </summary>
    internal class ConditionExpressionCollection : System.Collections.CollectionBase
    {
        /// <summary>Creates new instance of ConditionExpressionCollection class.</summary>
        public ConditionExpressionCollection()
            : base()
        {
        }

        /// <summary>Creates new ConditionExpressionCollection with items from the specified collection.</summary>
        /// <param name="items">Items to seed the collection with.</param>
        public ConditionExpressionCollection(ConditionExpression[] items)
            : base()
        {
            AddRange(items);
        }

        /// <summary>Creates new ConditionExpressionCollection with items from the specified collection.</summary>
        /// <param name="items">Items to seed the collection with.</param>
        public ConditionExpressionCollection(ConditionExpressionCollection items)
            : base()
        {
            AddRange(items);
        }

        /// <summary>Add a range of items to the collection.</summary>
        /// <param name="items">Items to add.</param>
        public virtual void AddRange(ConditionExpression[] items)
        {
            for (int z = 0; z < items.Length; z++)
            {
                this.List.Add(items[z]);
            }
        }

        /// <summary>Add a range of items to the collection.</summary>
        /// <param name="items">Items to add.</param>
        public virtual void AddRange(ConditionExpressionCollection items)
        {
            foreach (ConditionExpression item in items) 
            {
                this.List.Add(item);
            }
        }

        /// <summary>Appends given item to the end of collection.</summary>
        public virtual void Add(ConditionExpression value)
        {
            this.List.Add(value);
        }


        /// <summary>Determines whether the collection contains given item.</summary>
        public virtual bool Contains(ConditionExpression value)
        {
            return this.List.Contains(value);
        }


        /// <summary>Determines the index of a specific item in the collection.</summary>
        public virtual int IndexOf(ConditionExpression value)
        {
            return this.List.IndexOf(value);
        }


        /// <summary>Inserts item to collection at given index.</summary>
        public virtual void Insert(int index, ConditionExpression value)
        {
            this.List.Insert(index, value);
        }


        /// <summary>Gets or sets item at given index.</summary>
        public virtual ConditionExpression this[int index]
        {
            get { return ((ConditionExpression)(this.List[index])); }
            set { this.List[index] = value; }
        }


        /// <summary>Removes supplied item from collection.</summary>
        public virtual void Remove(ConditionExpression value)
        {
            this.List.Remove(value);
        }

        ///<summary>
        ///Returns an enumerator that can iterate through 
        ///the <see cref="ConditionExpressionCollection"/>.</summary>
        ///<returns><see cref="Enumerator"/> for 
        ///<see cref="ConditionExpressionCollection"/>.</returns>
        public new virtual ConditionExpressionCollection.Enumerator GetEnumerator() 
        {
            return new ConditionExpressionCollection.Enumerator(this);
        }

        /// <summary>Supports type-safe iteration over a <see cref="ConditionExpressionCollection"/>.</summary>
        public class Enumerator : System.Collections.IEnumerator
        {
            private System.Collections.IEnumerator wrapped;

            /// <summary>Initializes a new instance of the <see cref="Enumerator"/> class.</summary>
            public Enumerator(ConditionExpressionCollection collection)
            {
                this.wrapped = ((CollectionBase)collection).GetEnumerator();
            }

            ///<summary>Gets current item.</summary>
            public ConditionExpression Current
            {
                get { return ((ConditionExpression)(this.wrapped.Current)); }
            }

            ///<summary>Gets current item.</summary>
            object IEnumerator.Current
            {
                get { return ((ConditionExpression)(this.wrapped.Current)); }
            }

            ///<summary>Moves to next item.</summary>
            public bool MoveNext()
            {
                return this.wrapped.MoveNext();
            }


            ///<summary>Moves to start of collection.</summary>
            public void Reset()
            {
                this.wrapped.Reset();
            }
        }
    }
}
