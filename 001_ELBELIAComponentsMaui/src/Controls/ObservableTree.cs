/*
 * Wraps a data value of type T in a tree node that holds its parent link, folder and expansion
 * flags, a children-loaded flag, a sort index and a child count. Every setter raises
 * PropertyChanged only when the stored value really changes. Depth is not stored but counted from
 * the parent chain, so setting Parent also raises a change for Depth. The event argument classes
 * hand nodes to handlers: the generic ones are typed by T and read data through the node, while
 * the non-generic ones keep item and data as separate object references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ELBELIA.Components.Maui.Controls
{
    public sealed class TreeItem<T> : INotifyPropertyChanged
    {
        private T m_Data;
        private TreeItem<T>? m_Parent;
        private bool m_IsFolder;
        private bool m_IsExpanded;
        private bool m_ChildrenLoaded;
        private int m_SortIndex;
        private int m_ChildCount;

        public TreeItem(T data)
        {
            m_Data = data;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public T Data
        {
            get => m_Data;
            set
            {
                // EqualityComparer<T>.Default copes with null and with value types, so assigning
                // an equal value raises no event; for a reference type without its own Equals,
                // only the same instance counts as equal.
                if (EqualityComparer<T>.Default.Equals(m_Data, value))
                    return;

                m_Data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        public TreeItem<T>? Parent
        {
            get => m_Parent;
            set
            {
                // TreeItem<T> does not override ==, so this compares references, and reassigning
                // the same parent object raises nothing.
                if (m_Parent == value)
                    return;

                m_Parent = value;
                OnPropertyChanged(nameof(Parent));
                // Depth has no setter and is derived from the parent chain, so its change is
                // announced here, right after Parent.
                OnPropertyChanged(nameof(Depth));
            }
        }

        public bool IsFolder
        {
            get => m_IsFolder;
            set
            {
                if (m_IsFolder == value)
                    return;

                m_IsFolder = value;
                OnPropertyChanged(nameof(IsFolder));
            }
        }

        public bool IsExpanded
        {
            get => m_IsExpanded;
            set
            {
                if (m_IsExpanded == value)
                    return;

                m_IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool ChildrenLoaded
        {
            get => m_ChildrenLoaded;
            set
            {
                if (m_ChildrenLoaded == value)
                    return;

                m_ChildrenLoaded = value;
                OnPropertyChanged(nameof(ChildrenLoaded));
            }
        }

        public int SortIndex
        {
            get => m_SortIndex;
            set
            {
                if (m_SortIndex == value)
                    return;

                m_SortIndex = value;
                OnPropertyChanged(nameof(SortIndex));
            }
        }

        public int ChildCount
        {
            get => m_ChildCount;
            // Only code in the same assembly can change the count, and outside code can only read
            // it; this class itself never sets it.
            internal set
            {
                if (m_ChildCount == value)
                    return;

                m_ChildCount = value;
                OnPropertyChanged(nameof(ChildCount));
            }
        }


        /// <summary>
        /// Counts the steps up the parent chain on every read. A node with no parent is 0, and in
        /// root → folder → file the file reads 2. The parent links must not form a cycle, or this
        /// loop never ends.
        /// </summary>
        public int Depth
        {
            get
            {
                int depth = 0;
                var current = m_Parent;

                while (current is not null)
                {
                    ++depth;
                    current = current.Parent;
                }

                return depth;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing. The event args name the
            // changed property, so one handler can serve all properties.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public sealed class TreeItemEventArgs<T> : EventArgs
    {
        private readonly TreeItem<T> m_Item;

        public TreeItemEventArgs(TreeItem<T> item)
        {
            m_Item = item;
        }

        public TreeItem<T> Item => m_Item;

        /// <summary>
        /// This reads the node's current Data when it is accessed, not a copy taken when the args
        /// were made, so a later change to Data shows here.
        /// </summary>
        public T Data => Item.Data;
    }

    public sealed class TreeItemDropEventArgs<T> : EventArgs
    {
        private readonly TreeItem<T> m_DraggedItem;
        private readonly TreeItem<T> m_TargetItem;
        /// <summary>
        /// The drop position and promoted-to-root flag are stored exactly as given to the
        /// constructor; this class never checks or combines them.
        /// </summary>
        private readonly TreeDropPosition m_DropPosition;
        private readonly bool m_PromotedToRoot;

        public TreeItemDropEventArgs(
            TreeItem<T> draggedItem,
            TreeItem<T> targetItem,
            TreeDropPosition dropPosition,
            bool promotedToRoot)
        {
            m_DraggedItem = draggedItem;
            m_TargetItem = targetItem;
            m_DropPosition = dropPosition;
            m_PromotedToRoot = promotedToRoot;
        }

        public TreeItem<T> DraggedItem => m_DraggedItem;

        public TreeItem<T> TargetItem => m_TargetItem;

        public TreeDropPosition DropPosition => m_DropPosition;

        public bool PromotedToRoot => m_PromotedToRoot;
    }

    public sealed class TreeItemDragCompletedEventArgs<T> : EventArgs
    {
        private readonly TreeItem<T> m_Item;

        public TreeItemDragCompletedEventArgs(TreeItem<T> item)
        {
            m_Item = item;
        }

        public TreeItem<T> Item => m_Item;

        /// <summary>
        /// Like TreeItemEventArgs, this goes through the node, so it returns whatever Data holds
        /// when it is read.
        /// </summary>
        public T Data => Item.Data;
    }

    public sealed class TreeItemHostEventArgs : EventArgs
    {
        private readonly object m_Item;
        /// <summary>
        /// Unlike the generic args, data is passed in and kept apart from the item, so it stays the
        /// value given at construction even if the item's data later changes.
        /// </summary>
        private readonly object m_Data;

        public TreeItemHostEventArgs(object item, object data)
        {
            m_Item = item;
            m_Data = data;
        }

        public object Item => m_Item;

        public object Data => m_Data;
    }

    public sealed class TreeItemDropHostEventArgs : EventArgs
    {
        private readonly object m_DraggedItem;
        private readonly object m_TargetItem;
        /// <summary>
        /// The dragged and target data are kept as separate references next to their items, so they
        /// are not read from the item objects.
        /// </summary>
        private readonly object m_DraggedData;
        private readonly object m_TargetData;
        private readonly TreeDropPosition m_DropPosition;
        private readonly bool m_PromotedToRoot;

        public TreeItemDropHostEventArgs(
            object draggedItem,
            object targetItem,
            object draggedData,
            object targetData,
            TreeDropPosition dropPosition,
            bool promotedToRoot)
        {
            m_DraggedItem = draggedItem;
            m_TargetItem = targetItem;
            m_DraggedData = draggedData;
            m_TargetData = targetData;
            m_DropPosition = dropPosition;
            m_PromotedToRoot = promotedToRoot;
        }

        public object DraggedItem => m_DraggedItem;

        public object TargetItem => m_TargetItem;

        public object DraggedData => m_DraggedData;

        public object TargetData => m_TargetData;

        public TreeDropPosition DropPosition => m_DropPosition;

        public bool PromotedToRoot => m_PromotedToRoot;
    }

    public sealed class TreeItemDragCompletedHostEventArgs : EventArgs
    {
        private readonly object m_Item;
        private readonly object m_Data;

        public TreeItemDragCompletedHostEventArgs(object item, object data)
        {
            m_Item = item;
            m_Data = data;
        }

        public object Item => m_Item;

        public object Data => m_Data;
    }
}
