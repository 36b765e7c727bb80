/*
 * Turns an object's fields and properties into readable text by reflection, in two styles.
 * ObjectDumpFull writes an indented, multi-line tree. Its ToString picks a root path, then
 * DumpObject walks a type's members, DumpMember decides for each member whether to print it, show
 * its value or type, and recurse, and DumpEnumerable lists collection items; these methods call
 * one another one level deeper. Output is steered either by constructor options (expand depth,
 * enumerable expansion, mega mode) or by the Dump* attributes on types and members, whose
 * deeper-level settings are held in a per-level list shared through the recursion. ObjectDumpMini
 * writes one comma-separated line of name = value pairs and never recurses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CytaRix.Reflection
{
    #region DumpAttribute classes

    /// <summary>
    /// Marks a field or property for display by ObjectDumpFull in attribute mode, and a member may
    /// carry several. SubLevel is a relative depth: 0 applies to the member itself, and n applies
    /// to the members n levels below it once that member is expanded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class DumpAttribute : Attribute
    {
        public bool ShowValue { get; set; } 
        public bool ShowType { get ; set; }
        /// <summary>
        /// Made absolute in DumpMember by adding the member's level. For example, SubLevel 1 on a
        /// level-0 member targets every member of that member's expanded value at level 1.
        /// </summary>
        public int SubLevel { get; set; }
        /// <summary>
        /// By default the member is printed as value text without its type, and the attribute
        /// applies to the member itself.
        /// </summary>
        public DumpAttribute()
        {
            ShowValue = true;
            ShowType = false;
            SubLevel = 0;
        }
    }

    /// <summary>
    /// Asks for the member's value to be expanded into its own fields and properties rather than
    /// printed, so value and type are off by default.
    /// </summary>
    public class DumpObjectAttribute : DumpAttribute
    {
        public DumpObjectAttribute()
        {
            ShowValue = false;
            ShowType = false;
        }
    }

    /// <summary>
    /// Asks for a collection member to be listed item by item. The four switches map onto
    /// DumpEnumerable's formatting parameters, and FullDumpOfItems also forces one item per line.
    /// </summary>
    public class DumpEnumerableAttribute : DumpAttribute
    {
        public bool SingleLine { get; set; }
        public bool ShowItemNumbers { get; set; }
        public bool ShowTypeOfItems { get; set; }
        public bool FullDumpOfItems { get; set; }

        /// <summary>
        /// By default the items go on one numbered line as plain values, and nothing is printed for
        /// the collection's own value or type.
        /// </summary>
        public DumpEnumerableAttribute()
        {
            ShowValue = false;
            ShowType = false;

            SingleLine = true;
            ShowItemNumbers = true;
            FullDumpOfItems = false;
            ShowTypeOfItems = false;
        }
    }

    /// <summary>
    /// In attribute mode, IgnoreForFullDumpToo true hides the member, and false lets it through
    /// even where its visibility would hide it. A DumpAttribute on the same member still wins,
    /// because it is applied afterwards.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DumpIgnoreAttribute : Attribute
    {
        public bool IgnoreForFullDumpToo{ get; set; }
        public DumpIgnoreAttribute()
        {
            IgnoreForFullDumpToo = true;
        }
    }

    /// <summary>
    /// Class-level switch for attribute mode: even public members are hidden unless they carry a
    /// DumpAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = false)]
    public class DumpSpecifiedMembersOnlyAttribute : Attribute
    {
        public DumpSpecifiedMembersOnlyAttribute()
        {
        }
    }

    /// <summary>
    /// Class-level switch for attribute mode: every member is shown, public or not, and this
    /// overrides DumpSpecifiedMembersOnly. DumpIgnore can still hide single members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = false)]
    public class DumpAllMembersAttribute : Attribute
    {
        public DumpAllMembersAttribute()
        {
        }
    }

    #endregion

    /// <summary>
    /// Base for the dumpers, holding the object to describe. The debugger display shows that
    /// object's own ToString, so viewing it in the debugger does not build the dump.
    /// </summary>
    [DebuggerDisplay("{DebuggerToString()}")]
    public abstract class ObjectDump
    {
        protected object objToDump;
        public abstract override string ToString();
        public ObjectDump(object objToDump)
        {
            this.objToDump = objToDump;
        }
        public string DebuggerToString()
        {
            return string.Format("ObjectDump of {0}", (objToDump == null) ? "(unknown)" : objToDump.ToString());
        }

        /// <summary>
        /// Renders one value as a single line. Null becomes "(threw an exception)" when a getter
        /// failed and "(null)" otherwise. Backslashes are escaped first so the escapes added after
        /// them are not doubled, e.g. a tab becomes a backslash followed by t.
        /// </summary>
        protected static string ObjectToString(object obj, Exception exception)
        {
            if (obj == null)
            {
                if (exception != null)
                    return "(threw an exception)";
                else
                    return "(null)";
            }
            else
            {
                return obj.ToString().Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t").Replace("\v", "\\v");
            }
        }

        /// <summary>
        /// Decides whether a value may be walked member by member. Null, primitives, string,
        /// DateTime and TimeSpan are always printed as values, while any other non-null type,
        /// decimal and other structs included, can be expanded.
        /// </summary>
        protected static bool IsExpandableType(Type type)
        {
            return type != null 
                    && !type.IsPrimitive 
                    && type != typeof(string) 
                    && type != typeof(DateTime) 
                    && type != typeof(TimeSpan);
        }
    }

    #region ObjectDumpFull

    /// <summary>
    /// Multi-line tree dumper. Options mode (first constructor) limits depth by iExpandLevels, and
    /// attribute mode (the other two constructors) reads Dump* attributes from types and members.
    /// </summary>
    public class ObjectDumpFull : ObjectDump
    {
        /// <summary>
        /// When set, ToString lists objToDump as a collection using these switches instead of
        /// walking its members.
        /// </summary>
        private DumpEnumerableAttribute dumpEnumerableAttribute;
        private bool bUseDumpAttributes = false;
        private bool bMegaDump = false;
        private bool bExpandEnumerables = false;
        /// <summary>
        /// Options mode only: members at levels below this are expanded, and 0 keeps everything as
        /// plain values.
        /// </summary>
        private int iExpandLevels = 0;
        /// <summary>
        /// Attribute mode only. Each index holds the attributes parked by a member at that level,
        /// each keeping its absolute SubLevel so that members at that depth can pick it up. It
        /// stays null in options mode, where every use is skipped.
        /// </summary>
        private List<List<DumpAttribute>> aadumpAttributes = null;

        /// <summary>
        /// Options mode. With bExpandEnumerables set and a root collection that is not a string,
        /// the root is listed item by item. bMegaDump adds item types and puts one item per line,
        /// and any positive depth fully dumps expandable items.
        /// </summary>
        public ObjectDumpFull(object objToDump, bool bExpandEnumerables, bool bMegaDump, int iExpandLevels) : base(objToDump)
        {
            this.bMegaDump = bMegaDump;
            this.bExpandEnumerables = bExpandEnumerables;
            this.iExpandLevels = iExpandLevels;

            bUseDumpAttributes = false;

            if (bExpandEnumerables)     // if it's false, it doesn't matter what the values of the other options are as they are ignored
            {
                if (objToDump is IEnumerable && IsExpandableType(objToDump.GetType()))
                {
                    dumpEnumerableAttribute = new DumpEnumerableAttribute()
                        {
                            FullDumpOfItems = iExpandLevels > 0,
                            ShowValue = bMegaDump,
                            ShowType = bMegaDump,
                            ShowTypeOfItems = bMegaDump,
                            SingleLine = !bMegaDump
                        };
                }
            }
        }

        /// <summary>
        /// Attribute mode for a single object: the root's own type attributes decide which of its
        /// members appear.
        /// </summary>
        public ObjectDumpFull(object objToDump) : base(objToDump)
        {
            bUseDumpAttributes = true;
            aadumpAttributes = new List<List<DumpAttribute>>();
        }

        /// <summary>
        /// Attribute mode rooted at a collection and formatted by the given attribute. A null
        /// attribute falls back to dumping the object as a whole.
        /// </summary>
        public ObjectDumpFull(IEnumerable enumerableToDump, DumpEnumerableAttribute dumpEnumerableAttribute) : base(enumerableToDump)
        {
            this.dumpEnumerableAttribute = dumpEnumerableAttribute;
            bUseDumpAttributes = true;
            aadumpAttributes = new List<List<DumpAttribute>>();
        }

        /// <summary>
        /// An enumerable configured for listing is written item by item, an expandable object is
        /// walked with a "Type:" first line, and anything else becomes one escaped value.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (dumpEnumerableAttribute != null) 
            {
                // FullDumpOfItems forces one item per line. With the defaults, items 1 and 2 give
                // "0: 1, 1: 2" followed by one line break.
                bool bSingleLineEnumerables = dumpEnumerableAttribute.SingleLine && ! dumpEnumerableAttribute.FullDumpOfItems;
                int iIndex = 0;
                foreach (Object obj_ in (IEnumerable)objToDump)
                {
                    if (bSingleLineEnumerables && iIndex > 0)
                        sb.Append(", ");

                    if (dumpEnumerableAttribute.ShowItemNumbers)
                        sb.Append(iIndex.ToString() + ":");

                    // An expanded item gets a header such as "0: (Type)", or "-:" when unnumbered,
                    // and then its members indented two spaces, dumped at level 0.
                    if (dumpEnumerableAttribute.FullDumpOfItems && obj_ != null && IsExpandableType(obj_.GetType()))
                    {
                        if (!dumpEnumerableAttribute.ShowItemNumbers)
                            sb.Append("-:");

                        if (dumpEnumerableAttribute.ShowTypeOfItems)
                        {
                            if (dumpEnumerableAttribute.ShowItemNumbers)
                                sb.Append(" ");
                            sb.Append("(" + obj_.GetType().ToString() + ")");
                        }

                        sb.Append("\r\n");
                        DumpObject(sb, obj_, false, "  ", 0);
                    }
                    else
                    {
                        if (dumpEnumerableAttribute.ShowItemNumbers)
                            sb.Append(" ");

                        sb.Append(ObjectToString(obj_, null));

                        if (dumpEnumerableAttribute.ShowTypeOfItems && obj_ != null)
                            sb.Append(" (" + obj_.GetType().ToString() + ")");

                        if (!bSingleLineEnumerables)
                            sb.Append("\r\n");
                    }
                    iIndex++;
                }
                if (dumpEnumerableAttribute.SingleLine)
                    sb.Append("\r\n");
            }
            else if (objToDump != null && IsExpandableType(objToDump.GetType()))
            {
                DumpObject(sb, objToDump, true, "", 0);
            }
            else
            {
                sb.Append(ObjectToString(objToDump, null));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the members of obj, one DumpMember call each, using strRowPrefix as indentation.
        /// iLevel is the depth DumpMember uses for expansion limits and attribute matching. An
        /// exception here ends this object's member list and is written as one line at the same
        /// indentation.
        /// </summary>
        private void DumpObject(StringBuilder sb, object obj, bool bShowType, string strRowPrefix, int iLevel)
        {
            try
            {
                if (obj == null)
                    sb.Append(strRowPrefix + ObjectToString(obj, null) + "\r\n");
                else
                {
                    Type type = obj.GetType();

                    bool bShowSpecifiedMembersOnly = false;
                    bool bShowAllMembers = false;
                    // Type attributes are read with inheritance on, so markers on a base class
                    // also apply to derived types.
                    if (bUseDumpAttributes)
                    {
                        object[] objattributes = type.GetCustomAttributes(true);
                        foreach (object objattribute in objattributes)
                        {
                            if (objattribute is DumpSpecifiedMembersOnlyAttribute)
                                bShowSpecifiedMembersOnly = true;
                            else if (objattribute is DumpAllMembersAttribute)
                                bShowAllMembers = true;
                        }
                    }
                    else
                    {
                        // In options mode, a mega dump also shows non-public members.
                        bShowAllMembers = bMegaDump;
                    }

                    // KeyValuePair and DictionaryEntry values print only their properties, and in
                    // attribute mode their Key and Value are always expanded.
                    bool bDumpingItemsInAKeyValuePair = type == typeof(DictionaryEntry) || 
                                                        (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>));

                    if (bShowType)
                        sb.Append(strRowPrefix + "Type: " + type.Name + "\r\n");

                    /////////////
                    // fields
                    if (!bDumpingItemsInAKeyValuePair)      // don't want for example "[01] {28/11/2013 15:19:51} System.Collections.Generic.KeyValuePair<System.DateTime, int>: (Key = 28/11/2013 15:19:51, Value = 14)"
                    {
                        // Instance and static fields of any visibility. FlattenHierarchy adds the
                        // public and protected statics of base types.
                        FieldInfo[] afieldinfo = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                        if (afieldinfo.Length > 0)
                        {
                            foreach (FieldInfo fieldinfo_ in afieldinfo)
                            {
                                // In attribute mode every field reaches DumpMember, and the flag
                                // passed asks it to hide the field unless the field has its own
                                // DumpAttribute. That applies when the field is non-public or the
                                // type has DumpSpecifiedMembersOnly, unless the type has
                                // DumpAllMembers. Options mode passes false and filters here to
                                // public fields unless it shows all members.
                                if (bUseDumpAttributes || bShowAllMembers || fieldinfo_.IsPublic)
                                    DumpMember(sb, fieldinfo_, fieldinfo_.GetValue(obj), bUseDumpAttributes && !bShowAllMembers && (bShowSpecifiedMembersOnly || !fieldinfo_.IsPublic), false, strRowPrefix, null, iLevel);
                            }
                        }
                    }

                    /////////////
                    // properties
                    PropertyInfo[] apropertyinfo = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    if (apropertyinfo.Length > 0)
                    {
                        foreach (PropertyInfo propertyinfo_ in apropertyinfo)
                        {
                            // Indexers are skipped because they cannot be read without arguments.
                            if (propertyinfo_.GetIndexParameters().Length == 0)
                            {
                                bool bForceExpand = bUseDumpAttributes && bDumpingItemsInAKeyValuePair && (propertyinfo_.Name == "Key" || propertyinfo_.Name == "Value");   // don't want for example "[22] {31/03/2013 11:13:51} System.Collections.Generic.KeyValuePair<System.DateTime, int>: (Key = 31/03/2013 11:13:51, Value = 5)"

                                // A failing getter is caught per property, so a throw only marks
                                // that member as "(threw an exception)" and the rest of the object
                                // is still dumped.
                                Exception exceptionForProperty = null;
                                object objPropertyValue = null;
                                try
                                {
                                    objPropertyValue = propertyinfo_.GetValue(obj, null);
                                }
                                catch (Exception ex)
                                {
                                    exceptionForProperty = ex;
                                }

                                // GetAccessors returns public accessors only, so this is true for
                                // any property with a public getter or setter.
                                bool bHasPublicAccessor = propertyinfo_.GetAccessors().Length > 0;

                                // Same hiding rule as for fields, with a public getter or setter
                                // standing in for a public field.
                                if ((bUseDumpAttributes || bShowAllMembers || bHasPublicAccessor))
                                    DumpMember(sb, propertyinfo_, objPropertyValue, bUseDumpAttributes && !bShowAllMembers && (bShowSpecifiedMembersOnly || !bHasPublicAccessor), bForceExpand, strRowPrefix, exceptionForProperty, iLevel);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Append(strRowPrefix + "ObjectDump exception: " + ex + "\r\n");
            }
        }
        /// <summary>
        /// Writes one member as "Name = value (Type)" and decides whether to recurse. The flags
        /// start at plain-value defaults, are overridden by matching Dump* attributes or by
        /// options-mode depth rules, and are then limited by the value's actual type. A null
        /// memberInfo, used for nested collection items, prints no name and reads no member
        /// attributes.
        /// </summary>
        private void DumpMember(StringBuilder sb, MemberInfo memberInfo, object objValue, bool bIgnoreUnlessDumpAttributeExists, bool bForceExpandObject, string strRowPrefix, Exception exceptionForProperty, int iLevel)
        {
            try
            {
                // Auto-property storage fields carry names containing __BackingField, so dropping
                // them shows each such value once, under its property.
                if (memberInfo != null && memberInfo.Name.IndexOf("__BackingField") >= 0)
                    return;

                ////////////////////////////////////////
                bool bIgnore = bIgnoreUnlessDumpAttributeExists;
                bool bShowValue = true;
                bool bShowType = false;
                bool bExpandObject = false;
                bool bExpandEnumerables = false;
                bool bShowTypeOfItems = false;
                bool bFullDumpOfItems = false;
                bool bSingleLineEnumerables = true;
                bool bShowItemNumbers = true;

                if (bUseDumpAttributes)
                {
                    // Makes sure a list exists for this level so the clear at the end of the
                    // method can index it.
                    while (aadumpAttributes.Count <= iLevel)
                        aadumpAttributes.Add(new List<DumpAttribute>());

                    object[] objattributes = memberInfo != null ? memberInfo.GetCustomAttributes(true) : new object[0];
                    List<DumpAttribute> dumpattributes = new List<DumpAttribute>();
                    // Collects attributes parked by ancestors for exactly this depth. For example,
                    // SubLevel 1 on a level-0 member then applies to every member of that member's
                    // value.
                    foreach (List<DumpAttribute> listdumpattributes in aadumpAttributes)      // at this level
                    {
                        foreach (DumpAttribute dumpattribute in listdumpattributes)           // at this level
                        {
                            if (dumpattribute.SubLevel == iLevel)
                                dumpattributes.Add(dumpattribute);
                        }
                    }
                    foreach (object objattribute in objattributes)
                    {
                        // The exact type test means only DumpIgnoreAttribute itself sets bIgnore
                        // here.
                        if (objattribute.GetType() == typeof(DumpIgnoreAttribute))
                            bIgnore = ((DumpIgnoreAttribute)objattribute).IgnoreForFullDumpToo;
                        else if (objattribute is DumpAttribute)
                        {
                            DumpAttribute dumpattribute = (DumpAttribute)objattribute;

                            // Makes SubLevel absolute on this attribute instance. SubLevel 1 on a
                            // level-2 member becomes 3 and is parked, while SubLevel 0 becomes 2
                            // and applies now.
                            dumpattribute.SubLevel += iLevel;
                            // A level deeper than this member's own is parked for that layer
                            // instead of applying here.
                            if (dumpattribute.SubLevel > iLevel)     // we will deal with it later (e.g. if we have 2 at level 0 and in current layer something requests for level 1 that this attribute relates to)
                            {
                                // The attribute is stored under this member's own level, not under
                                // its target depth. The clear at the end of the method therefore
                                // drops it once this member's subtree is written, and sibling
                                // members never see it.
                                while (aadumpAttributes.Count <= dumpattribute.SubLevel)
                                    aadumpAttributes.Add(new List<DumpAttribute>());
                                aadumpAttributes[iLevel].Add(dumpattribute);                //  add to list for next layer
                            }
                            else       // it's relevant to this layer
                                dumpattributes.Add(dumpattribute);      // at this level only
                        }
                    }

                    // Applied in list order, parked attributes first. Each exact-type match
                    // overwrites the flags it sets, so a later attribute replaces earlier
                    // settings, and DumpAttribute subclasses other than these three change
                    // nothing.
                    foreach (DumpAttribute dumpattribute in dumpattributes)
                    {
                        if (dumpattribute.GetType() == typeof(DumpAttribute))
                        {
                            bIgnore = false;        // because we've matched up with us being interested in the data, so no ignoring required
                            bShowValue = dumpattribute.ShowValue;
                            bShowType = dumpattribute.ShowType;
                        }
                        else if (dumpattribute.GetType() == typeof(DumpObjectAttribute))
                        {
                            bIgnore = false;        // because we've matched up with us being interested in the data, so no ignoring required
                            bExpandObject = true;   // because it's a DumpObjectAttribute
                            bShowValue = dumpattribute.ShowValue;
                            bShowType = dumpattribute.ShowType;
                        }
                        else if (dumpattribute.GetType() == typeof(DumpEnumerableAttribute))
                        {
                            bIgnore = false;                    // because we've matched up with us being interested in the data, so no ignoring required
                            bExpandEnumerables = true;          // because it's a DumpEnumerableAttribute
                            bExpandObject = false;              // because if it's both an Enumerable and an object then we'll let the FIRST attribute take precedence as DumpEnumerableAttribute has more options for formatting the data
                                                                // bExpandObject will be set to true by DumpMember if this item is itself an enumerable to continually dump down the member chain
                            bShowType = dumpattribute.ShowType;
                            bShowValue = dumpattribute.ShowValue;
                            bShowTypeOfItems = ((DumpEnumerableAttribute)dumpattribute).ShowTypeOfItems;
                            bFullDumpOfItems = ((DumpEnumerableAttribute)dumpattribute).FullDumpOfItems;
                            bSingleLineEnumerables = ((DumpEnumerableAttribute)dumpattribute).SingleLine;
                            bShowItemNumbers = ((DumpEnumerableAttribute)dumpattribute).ShowItemNumbers;
                        }
                    }
                }
                else
                {
                    // Options-mode example with iExpandLevels 2. A level-0 member expands and
                    // fully dumps collection items (1 < 2). A level-1 member expands but lists
                    // items as values (2 < 2 fails). A level-2 member prints its value only.
                    bExpandEnumerables = this.bExpandEnumerables && iLevel < iExpandLevels;      
                    bExpandObject = iLevel < iExpandLevels;
                    bFullDumpOfItems = this.bExpandEnumerables && iLevel + 1 < iExpandLevels;        // because we have updated iLevel by 1 on the call to DumpEnumerable()
                    bShowType = bMegaDump;
                    bSingleLineEnumerables = !bMegaDump;
                }

                ////////////////////////////////////////
                if (!bIgnore)
                {
                    Type typeOfMember = objValue != null ? objValue.GetType() : null;

                    // Key and Value of pairs, and nested collections inside a listed collection,
                    // arrive here forced to expand.
                    if (bForceExpandObject)
                    {
                        bExpandObject = true;       // because we're forced to
                        bExpandEnumerables = true;  // because we're forced to
                    }

                    // A full item dump puts each item on its own line, whatever SingleLine says.
                    if (bFullDumpOfItems)
                        bSingleLineEnumerables = false;

                    // Null counts as non-expandable, so a null member prints "(null)", or "(threw
                    // an exception)" when its getter failed.
                    if (!IsExpandableType(typeOfMember))
                    {
                        bExpandObject = false;      // because we can't expand these types of objects
                        bExpandEnumerables = false; // because we can't expand these types of objects
                        bShowValue = true;          // because we're showing a value directly as the member isn't an expandable type
                                                    // (or because the call to objValue.ToString() threw an exception)
                    }

                    if (memberInfo != null)
                        sb.Append(strRowPrefix + memberInfo.Name + " =");

                    // bShowValue can be true, or bExpandObject can be true, or exceptionForProperty can be non-null
                    if (bShowValue || exceptionForProperty != null)
                        sb.Append(" " + ObjectToString(objValue, exceptionForProperty));

                    if (bShowType && typeOfMember != null)
                        sb.Append(" (" + typeOfMember + ")");

                    // Children of this member are indented two more spaces.
                    strRowPrefix += "  ";

                    // A string passes this test, but expansion was turned off for it above, so it
                    // only ends the line.
                    IEnumerable ienum = objValue as IEnumerable;
                    if (ienum != null)              // IEnumerable
                    {
                        if (bExpandEnumerables)
                            DumpEnumerable(sb, ienum, bSingleLineEnumerables, bShowTypeOfItems, bShowItemNumbers, bFullDumpOfItems, strRowPrefix, iLevel);
                        else
                        {
                            // A collection that is not expanded shows its size, e.g. " (count =
                            // 3)" for three items, unless its members are about to be dumped
                            // instead.
                            ICollection icollOfEnumerable = objValue as ICollection;
                            if (icollOfEnumerable != null && !bExpandObject)
                                sb.Append(" (count = " + icollOfEnumerable.Count.ToString() + ")");
                            sb.Append("\r\n");
                            if (bExpandObject)
                                DumpObject(sb, objValue, false, strRowPrefix, iLevel+1);
                        }
                    }
                    else                            // not an IEnumerable
                    {
                        sb.Append("\r\n");
                        if (bExpandObject)
                            DumpObject(sb, objValue, false, strRowPrefix, iLevel+1);
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Append(strRowPrefix + "ObjectDump exception: " + ex + "\r\n");
            }

            // Runs even after an exception, dropping the attributes this member parked so they do
            // not reach sibling members.
            if (bUseDumpAttributes && aadumpAttributes.Count > iLevel)
            {
                aadumpAttributes[iLevel].Clear();       // as we are leaving this level, don't waste any time in carrying them forward if they are dud for the next level now, to save time
            }
        }


        // on entry out current depth score is teh level at which we are expanding enumerables
        // a list will be treated separately from eg. a Dictionary (which has KeyValuePairs) regardless of whether what we're storing in a list is a KeyValuePair and we're expanding it.
        private void DumpEnumerable(StringBuilder sb, IEnumerable ienum, bool bSingleLineEnumerables, bool bShowTypesInEnumerables, bool bShowItemNumbersInEnumerables, bool bExpandObjectsInEnumerables, string strRowPrefix, int iLevel)
        {
            // Options mode re-applies the depth limit to item expansion, counting items one level
            // below the collection's member.
            if (!bUseDumpAttributes)
            {
                bExpandObjectsInEnumerables = bExpandObjectsInEnumerables && iLevel + 1 < iExpandLevels;        // because we have updated iLevel by 1 on the call to DumpEnumerable()
            }

            // Items start on a fresh line. A single-line list shares one prefixed row joined by ",
            // ", and a multi-line list prefixes every item with strRowPrefix.
            sb.Append("\r\n");
            int iIndex = 0;

            foreach (Object obj_ in ienum)
            {
                if (bSingleLineEnumerables && iIndex > 0)
                    sb.Append(", ");
                else
                    sb.Append(strRowPrefix);

                if (bShowItemNumbersInEnumerables)
                    sb.Append(iIndex.ToString() + ":");

                // Expandable items are written in full one level deeper. A nested collection goes
                // through DumpMember with no name and forced expansion, so it is listed too. Any
                // other object gets its members indented two more spaces.
                if (bExpandObjectsInEnumerables && obj_ != null && IsExpandableType(obj_.GetType()))
                {
                    if (!bShowItemNumbersInEnumerables)
                        sb.Append("-:");

                    if (bShowTypesInEnumerables)
                    {
                        if (bShowItemNumbersInEnumerables)
                            sb.Append(" ");
                        sb.Append("(" + obj_.GetType().ToString() + ")");
                    }

                    if (obj_ is IEnumerable)
                    {
                        DumpMember(sb, null, obj_, false, true, strRowPrefix, null, iLevel+1);
                    }
                    else
                    {
                        sb.Append("\r\n");
                        DumpObject(sb, obj_, false, strRowPrefix + "  ", iLevel+1);
                    }
                }
                else
                {
                    if (bShowItemNumbersInEnumerables)
                        sb.Append(" ");

                    sb.Append(ObjectToString(obj_, null));

                    if (bShowTypesInEnumerables && obj_ != null )
                        sb.Append(" (" + obj_.GetType().ToString() + ")");

                    if (!bSingleLineEnumerables)
                        sb.Append("\r\n");
                }
                iIndex++;
            }
            // A single-line list ends its row here, because in multi-line mode each plain item
            // already ended its own line.
            if (bSingleLineEnumerables)
                sb.Append("\r\n");
        }
    }
    #endregion

    #region ObjectDumpMini

    /// <summary>
    /// Compact one-line dumper. It writes either the object's own fields and properties as "Name =
    /// value" pairs or a collection's items, all joined by ", ", without recursion.
    /// </summary>
    public class ObjectDumpMini : ObjectDump
    {
        private bool bShowItemNosForEnumerable;
        private bool bDumpEnumerable;

        public ObjectDumpMini(object objToDump) : base(objToDump)
        {
            bDumpEnumerable = false;
        }
        /// <summary>
        /// Collection form: each item is printed through its own ToString, numbered as "0: ", "1: "
        /// when asked.
        /// </summary>
        public ObjectDumpMini(IEnumerable enumerableToDump, bool bShowItemNumbers) : base(enumerableToDump)
        {
            bDumpEnumerable = true;
            bShowItemNosForEnumerable = bShowItemNumbers;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (objToDump == null)
                sb.Append(ObjectToString(objToDump, null));
            else if ( ! bDumpEnumerable) 
            {
                DumpObject(sb, objToDump);
            }
            else
            {
                int iIndex = 0;
                foreach (Object obj_ in (IEnumerable)objToDump)
                {
                    // A non-empty builder means something was already written, so the separator
                    // goes before every item except the first.
                    if (sb.Length > 0)
                        sb.Append(", ");

                    if (bShowItemNosForEnumerable)
                        sb.Append(iIndex.ToString() + ": ");

                    sb.Append(ObjectToString(obj_, null));
                    iIndex++;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fields and non-indexed properties each go to DumpMember, and getter failures are passed
        /// on rather than thrown. Any other exception ends the list with an "ObjectDump exception:"
        /// entry.
        /// </summary>
        private void DumpObject(StringBuilder sb, object obj)
        {
            try
            {
                Type type = obj.GetType();

                FieldInfo[] afieldinfo = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (afieldinfo.Length > 0)
                {
                    foreach (FieldInfo fieldinfo_ in afieldinfo)
                    {
                        // Const fields are skipped.
                        if ( ! fieldinfo_.IsLiteral)
                        {
                            DumpMember(sb, fieldinfo_, fieldinfo_.GetValue(obj), null);
                        }
                    }
                }

                PropertyInfo[] apropertyinfo = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (apropertyinfo.Length > 0)
                {
                    foreach (PropertyInfo propertyinfo_ in apropertyinfo)
                    {
                        if (propertyinfo_.GetIndexParameters().Length == 0)
                        {
                            Exception exceptionForProperty = null;
                            object objPropertyValue = null;
                            try
                            {
                                objPropertyValue = propertyinfo_.GetValue(obj, null);
                            }
                            catch (Exception ex){
                                exceptionForProperty = ex;
                            }

                            DumpMember(sb, propertyinfo_, objPropertyValue, exceptionForProperty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Append("ObjectDump exception: " + ObjectToString(ex, null));
            }
        }

        private void DumpMember(StringBuilder sb, MemberInfo memberInfo, object objValue, Exception exceptionForProperty)
        {
            try
            {
                if (memberInfo.Name.IndexOf("__BackingField") < 0)
                {
                    // Members whose ToString equals their type name are left out. For example, a
                    // List<int> member prints as its type name and is therefore omitted. Null
                    // values and failed getters are still shown.
                    if (objValue == null || objValue.ToString() != objValue.GetType().ToString())
                    {
                        if (sb.Length > 0)
                            sb.Append(", ");

                        sb.Append(memberInfo.Name + " = " + ObjectToString(objValue, exceptionForProperty));
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Append("ObjectDump exception: " + ObjectToString(ex, null));
            }
        }
    }

    #endregion
}
