/*
 * Indexes entities by their bounding rectangles in a quadtree over a fixed area, passing work to a
 * root QuadTreeNode. Each entity's SavedInQTreeRect holds the rectangle it was stored with: Insert
 * sets it, Remove resets it to a zero rectangle, and UpdateItem compares against it to skip
 * entities whose rectangle has not changed. Queries, the debug query and ForEach all delegate to
 * the root.
 */
namespace QTree
{
    public class QuadTree
    {
        private QuadTreeNode m_root;
        private BoundingRect m_rectangle;

        public QuadTree(BoundingRect rectangle)
        {
            m_rectangle = rectangle;
            m_root = new QuadTreeNode(m_rectangle, null);
        }

        public int Count
        {
            get { return m_root.Count; }
        }

        public void Insert(Assets._Controllable.BasicEntity.Entity item)
        {
            // An entity not wholly inside the tree's bounds is skipped and its saved rectangle is
            // left untouched.
            if (!m_root.Bounds.Contains(item.BoundingRectangle))
                return;

            m_root.Insert(item);
            item.SavedInQTreeRect = item.BoundingRectangle;
        }

        public void Remove(Assets._Controllable.BasicEntity.Entity item)
        {
            m_root.Remove(item);
            item.SavedInQTreeRect = new BoundingRect();
        }

        public void UpdateItem(Assets._Controllable.BasicEntity.Entity item)
        {
            // An unchanged rectangle needs no move, and a rectangle now outside the root bounds is
            // ignored too.
            if (item.SavedInQTreeRect == item.BoundingRectangle)
                return;
            if (!m_root.Bounds.Contains(item.BoundingRectangle))
                return;
            m_root.Update(item);
        }

        public System.Collections.Generic.List<Assets._Controllable.BasicEntity.Entity> Query(BoundingRect area)
        {
            System.Collections.Generic.List<Assets._Controllable.BasicEntity.Entity> results = m_root.Query(area);
            return results;
        }

        public System.Collections.Generic.List<Assets._Controllable.BasicEntity.Entity> Query(BoundingRect area, System.Func<Assets._Controllable.BasicEntity.Entity, bool> filter)
        {
            return m_root.Query(area, filter);
        }

        public System.Collections.Generic.List<Assets._Controllable.BasicEntity.Entity> DebugQuery(BoundingRect area, ref System.Collections.Generic.List<Assets._Controllable.BasicEntity.Entity> missedList, ref System.Collections.Generic.List<BoundingRect> searchList)
        {
            // Both ref lists are replaced with new ones, so whatever the caller passed in is
            // dropped before the root fills them.
            missedList = new System.Collections.Generic.List<Assets._Controllable.BasicEntity.Entity>();
            searchList = new System.Collections.Generic.List<BoundingRect>();
            System.Collections.Generic.List<Assets._Controllable.BasicEntity.Entity> results = m_root.DebugQuery(area, ref missedList, ref searchList);
            return results;
        }

        public void ForEach(QTAction action)
        {
            m_root.ForEach(action);
        }

        public delegate void QTAction(QuadTreeNode obj);
    }
}
