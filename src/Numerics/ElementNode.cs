/*
 * Builds a lightweight XML element tree and reads typed attribute values from it. Parse walks an
 * XmlReader into nodes that hold a name, a child list and an attribute table. The child list and
 * attribute table are created lazily by ChildNodes and Attributes, which is why HasChildren,
 * FirstChild and LastChild check for null. Each typed GetAttribute overload falls back to the
 * caller's default.
 */
namespace Numerics{
using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;

internal sealed class ElementNode
	{
	internal System.String Name;
	internal System.Collections.ArrayList ChildList;
	internal System.Collections.Hashtable AttributeTable;

	internal ElementNode()
		{
		}

	public override System.String ToString()
		{
			return Name;
		}

	internal System.Boolean HasChildren
		{
		get {
		return ChildList!=null && ChildList.Count>0;
		}
		}

	internal System.Collections.ArrayList ChildNodes
		{
		get {
		if(ChildList==null)ChildList=new System.Collections.ArrayList();
        return ChildList;
		}
		}

	internal Numerics.ElementNode FirstChild
		{
		get {
        if(ChildList==null || ChildList.Count<1)
            return null;
        return ChildList[0] as Numerics.ElementNode;
		}
		}

	internal Numerics.ElementNode LastChild
		{
		get {
        if(ChildList==null || ChildList.Count<1)
            return null;
        return ChildList[ChildList.Count-1] as Numerics.ElementNode;
		}
		}

	internal System.Collections.Hashtable Attributes
		{
		get {
            if(AttributeTable == null)
                AttributeTable=new System.Collections.Hashtable();
            return AttributeTable;
		}
		}

	/// <summary>
	/// The stack starts with an unnamed root. Each element is added to the children of the stack
	/// top, and only non-empty elements are pushed, since an empty element raises no EndElement.
	/// For &lt;a&gt;&lt;b/&gt;&lt;/a&gt;, the root holds a and a holds b. Text and comments are
	/// skipped.
	/// </summary>
	internal static Numerics.ElementNode Parse(System.Xml.XmlReader reader){
	System.Collections.ArrayList stack = new System.Collections.ArrayList();
    stack.Add(new Numerics.ElementNode());
    while(reader.Read()){
    switch(reader.NodeType){
    case XmlNodeType.Element:
    bool isEmpty = reader.IsEmptyElement;
    Numerics.ElementNode new_ = new Numerics.ElementNode();
    new_.Name= reader.Name;
    if(reader.HasAttributes){
    reader.MoveToFirstAttribute();
    // Keys are qualified names, which are unique in an element, so two attributes that share a
    // local name under different prefixes are both kept.
    new_.Attributes.Add(reader.Name,reader.Value);
    while(reader.MoveToNextAttribute()){
    new_.Attributes.Add(reader.Name,reader.Value);
    }
    }
    Numerics.ElementNode parent = stack[stack.Count-1] as Numerics.ElementNode ;
    parent.ChildNodes.Add(new_);
    if(isEmpty==false)stack.Add(new_);
    break;
    case XmlNodeType.EndElement:
    stack.RemoveAt(stack.Count-1);
    break;
    }
    }
    return stack[0] as Numerics.ElementNode ;
	}

	/// <summary>
	/// Matches Name exactly, case-sensitively, among direct children only.
	/// </summary>
	internal System.Collections.ArrayList FindChildren(System.String name)
		{
		System.Collections.ArrayList result= new System.Collections.ArrayList();
		if(ChildList==null)
			return result;
		foreach(Numerics.ElementNode child in ChildList){
			if(child.Name == name)
					result.Add(child);
			}
		return result;
		}

	/// <summary>
	/// A missing table, a missing attribute or any parse error yields defaultValue, since the
	/// exception is swallowed.
	/// </summary>
	internal System.Int32 GetAttribute(System.String name,System.Int32 defaultValue)
		{
		System.Int32 result=defaultValue;
		try{
			if(AttributeTable!=null)
				{
				System.Object value= AttributeTable[name];
				if(value != null)result=Int32.Parse((System.String)value,System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				}
			}
			catch{}
		return result;
		}

	internal System.Int64 GetAttribute(System.String name,System.Int64 defaultValue)
		{
		System.Int64 result=defaultValue;
		try{
		if(AttributeTable!=null)
			{
			System.Object value= AttributeTable[name];
			if(value != null)result=Int64.Parse((System.String)value,System.Globalization.NumberStyles.Integer,System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}
		}catch{}
		return result;
		}

	internal System.Single GetAttribute(System.String name,System.Single defaultValue)
		{
		System.Single result=defaultValue;
		try{
		if(AttributeTable!=null)
			{
			System.Object value= AttributeTable[name];
			// Invariant culture makes "1.5" parse as one and a half whatever the machine's locale.
			if(value != null)result=Single.Parse((System.String)value,System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}
		}catch{}
		return result;
		}

	internal System.DateTime GetAttribute(System.String name,System.DateTime defaultValue)
		{
		System.DateTime result=defaultValue;
		try{
		if(AttributeTable!=null)
			{
			System.Object value= AttributeTable[name];
			if(value != null)
				{
				// The text is read as a tick count, so "0" gives DateTime.MinValue.
				System.Int64 ticks = Int64.Parse((System.String)value,System.Globalization.NumberStyles.Integer,System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
				result = new System.DateTime(ticks);
				}
			}
		}catch{}
		return result;
		}

	internal System.Boolean GetAttribute(System.String name,System.Boolean defaultValue)
		{
		System.Boolean result=defaultValue;
		try{
		if(AttributeTable!=null)
			{
			System.Object value= AttributeTable[name];
			// Boolean.Parse accepts True or False, ignoring case and surrounding spaces; "1" fails
			// and returns the default.
			if(value != null)result=Boolean.Parse((System.String)value);
			}
		}catch{}
		return result;
		}

	internal System.String GetAttribute(System.String name,System.String defaultValue)
		{
		System.String result=defaultValue;
		try{
		if(AttributeTable!=null)
			{
			System.Object value= AttributeTable[name];
			// A value that is not a string makes the cast throw, and the catch returns the
			// default.
			if(value != null)result=(System.String)value;
			}
		}catch{}
		return result;
		}
	}


}
