namespace Common
{
    /// <summary>
    /// Base of every object whose settings come from XML attributes (widgets, atlases, layout descriptions).
    /// Two schemes live side by side:
    /// - the index scheme: a subclass numbers its attributes (an *Attributes enum), overrides
    ///   GetAttributeIndex/GetAttributeName/GetAttrubuteCount/SetAttribute(int)/GetAttribute(int)/IsDefaultAttribute
    ///   and calls base for the indices it does not know;
    /// - the reflection scheme: fields and properties marked [BindAttribute("xml_name")] (see AttributeBindings).
    /// The name-based SetAttribute/GetAttribute try the reflection members first, then the index scheme.
    /// </summary>
    public abstract class IAttributes
    {
        /// Reflection bindings of this object's type (created on first use; the per-type data is cached).
        private AttributeBindings _bindings;

        //-----------------------------------------------------------------------
        /// Index of the attribute named theName, or -1 when the object has no such indexed attribute.
        public virtual int GetAttributeIndex(string theName)
        {
            return -1;
        }

        //-----------------------------------------------------------------------
        /// Name of the indexed attribute, or an empty string for an index the object does not know.
        public virtual string GetAttributeName(int theIndex)
        {
            return string.Empty;
        }

        //-----------------------------------------------------------------------
        /// Number of indexed attributes (the indices are 0 .. count - 1).
        public virtual int GetAttrubuteCount()
        {
            return 0;
        }

        //-----------------------------------------------------------------------
        /// Sets an indexed attribute from its string form; false when the index is unknown or the value is wrong.
        public virtual bool SetAttribute(int theIndex, string theValue)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        /// Writes the string form of an indexed attribute into theValue; false when the index is unknown.
        public virtual bool GetAttribute(int theIndex, ref string theValue)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        /// True when the indexed attribute holds its default value (and need not be written out).
        /// An index the object does not know has nothing to write, so it counts as default.
        public virtual bool IsDefaultAttribute(int theIndex)
        {
            return true;
        }

        //-----------------------------------------------------------------------
        /// Sets the attribute named theName: a [BindAttribute] member first, then an indexed attribute.
        public virtual bool SetAttribute(string theName, string theValue)
        {
            if (Bindings.Contains(theName))
            {
                return Bindings.Bind(theName, this, theValue);
            }
            int index = GetAttributeIndex(theName);
            return index >= 0 && SetAttribute(index, theValue);
        }

        //-----------------------------------------------------------------------
        /// Gets the string form of the attribute named theName: a [BindAttribute] member first, then an indexed one.
        public virtual bool GetAttribute(string theName, ref string theValue)
        {
            if (Bindings.Contains(theName))
            {
                return Bindings.Get(theName, this, ref theValue);
            }
            int index = GetAttributeIndex(theName);
            return index >= 0 && GetAttribute(index, ref theValue);
        }

        //-----------------------------------------------------------------------
        private AttributeBindings Bindings
        {
            get
            {
                if (_bindings == null)
                {
                    _bindings = new AttributeBindings(GetType());
                }
                return _bindings;
            }
        }
    }
}
