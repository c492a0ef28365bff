/*
 * Holds one cache item's key and its creation and expiry times, with a name field and a property
 * bag that is created only when first needed.
 */
using System;
using System.Collections;

namespace Numerics
{
internal sealed class CacheEntry
{
  internal string name;
  
  internal DateTime created;
  
  internal DateTime expiry;
  
  internal string keyValue;
  
  internal Hashtable propertyBag;
  
  internal CacheEntry(string keyValue, DateTime created, DateTime expiry)
  {
    this.keyValue = keyValue;
    this.created = created;
    this.expiry = expiry;
  }
  
  public string Name {
    // The constructor leaves name unset, so this returns null until internal code assigns the
    // field.
    get { return this.name; }
  }

  
  public DateTime Created {
    get { return this.created; }
  }

  
  public DateTime Expiry {
    get { return this.expiry; }
  }

  
  public string Key {
    get { return this.keyValue; }
  }

  
  public IDictionary Properties {
    get {
      // Created on first access, so reading Properties always allocates the table.
      if (this.propertyBag == null) {
        this.propertyBag = new Hashtable();
        }
      return this.propertyBag;
      }
  }

  
  internal bool HasProperties {
    // Checks for properties without creating the table, unlike Properties.
    get { return this.propertyBag != null && this.propertyBag.Count > 0; }
  }
}
}
