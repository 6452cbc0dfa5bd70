/*
 * Typed list of IModelUser objects built on CollectionBase that raises Added and Removed events
 * from its Add and Remove methods. Items go straight into InnerList, so the constructors and the
 * indexer setter raise no events. A nested enumerator walks the live list by position.
 */
using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
   [Serializable]
   public class ModelUserCollection : CollectionBase, IModelUserCollection
   {
      public delegate void AddDelegate(IModelUser modelUser);
      public delegate void RemoveDelegate(IModelUser modelUser);

      public event AddDelegate Added;
      public event RemoveDelegate Removed;

      public virtual int Add(IModelUser obj)
      {
         // Null is refused here, though the indexer setter and constructors do not check for it.
         if (obj == null)
            throw new ArgumentNullException("obj", "Object added must not be null");

         int index = InnerList.Add(obj);
         // Raised after the item is stored, so handlers already see it in the collection.
         OnAdded(obj);
         return index;
      }

      public virtual void Remove(IModelUser obj)
      {
         // Removed is raised whether or not the object was in the list, since removing an absent
         // item leaves the list unchanged.
         InnerList.Remove(obj);
         OnRemoved(obj);
      }

      IModelUserEnumerator IModelUserCollection.GetEnumerator()
      {
         return new ModelUserEnumerator(this);
      }

      public virtual IModelUser this[int index]
      {
         get
         {
            return (IModelUser)InnerList[index];
         }
         set
         {
            InnerList[index] = value;
         }
      }
      #region Nested class - ModelUserEnumerator

      public class ModelUserEnumerator : IModelUserEnumerator
      {
         private ModelUserCollection m_Collection;
         /// <summary>
         /// -1 is before the first item, so reading Current in that state throws from the list
         /// indexer.
         /// </summary>
         private int m_Position = -1;

         internal ModelUserEnumerator(ModelUserCollection Collection)
         {
            m_Collection = Collection;
         }

         public object Current
         {
            get
            {
               // Access the inner collection
               return m_Collection.InnerList[m_Position];
            }
         }

         public bool MoveNext()
         {
            // Compares against the current count on each call, so items added during enumeration
            // are visited.
            if (m_Position < m_Collection.InnerList.Count - 1)
            {
               m_Position += 1;
               return true;
            }
            else
            {
               return false;
            }
         }

         public void Reset()
         {
            m_Position = -1;
         }

         IModelUser IModelUserEnumerator.Current
         {
            get
            {
               return (IModelUser)m_Collection.InnerList[m_Position];
            }
         }
      }

      #endregion Nested class - ModelUserEnumerator

      public ModelUserCollection()
      {
      }

      public ModelUserCollection(IModelUser[] objs)
      {
         for (int i = 0; i < objs.Length; i++)
            InnerList.Add(objs[i]);
      }

      public ModelUserCollection(ArrayList objs)
      {
         foreach (object obj in objs)
         {
            // The first item that does not implement IModelUser aborts construction with
            // InvalidOperationException.
            if (obj is IModelUser)
               InnerList.Add(obj);
            else
               throw new InvalidOperationException("All objects added to ModelUserCollection must implement IModelUser");
         }
      }

      protected virtual void OnAdded(IModelUser modelUser)
      {
         if (Added != null)
            Added(modelUser);
      }

      protected virtual void OnRemoved(IModelUser modelUser)
      {
         if (Removed != null)
            Removed(modelUser);
      }
   }
}
