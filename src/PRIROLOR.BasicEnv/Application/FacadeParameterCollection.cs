/*
 * Links one model parameter collection, identified by its collection number, to the client in both
 * directions. For parameters the client fetched through GetParameter, AfterChange events become
 * typed change events that put hands to ModelFacade.Enter for buffering. ParameterChanged applies
 * edits coming from the client and then reports a Synchronized change for that parameter.
 * Forwarding finds a parameter's index by name in the list that GetParameterNames cached, so that
 * method must run before any subscribed parameter changes. doConversion packs value domains into
 * bytes, and Dispose drops the subscriptions.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
  internal class FacadeParameterCollection : IDisposable
  {
    internal FacadeParameterCollection(IParameterCollection parameterCollection, int collection, ModelFacade modelFacade)
    {
      this.parameterCollection = parameterCollection;
      this.collection = collection;
      this.modelFacade = modelFacade;
    }


    internal string[] GetParameterNames()
    {
      // The array is kept as the lookup table for name2Index. A name's position here is the
      // nameIndex sent with every change event.
      parameterNames = new string[parameterCollection.Count];
      int i = 0;
      foreach (IParameter parameter in parameterCollection)
        parameterNames[i++] = parameter.Name;
      return parameterNames;
    }


    internal IParameter GetParameter(int nameIndex)
    {
      IParameter parameter;
      parameter = parameterCollection[nameIndex];
      // Each call adds another subscription, so fetching the same parameter twice makes each of
      // its changes enter the buffer twice.
      parameter.AfterChange += new ParameterEventHandler(parameter_AfterChange);
      return parameter;
    }


    internal void RemoveAllSubscribtions()
    {
      foreach (IParameter para in parameterCollection)
        para.AfterChange -= new ParameterEventHandler(parameter_AfterChange);
    }

    internal void ParameterChanged(int nameIndex, ParameterChange part, string val)
    {
      IParameter parameter = parameterCollection[nameIndex];
      // Parts without a case leave the parameter unchanged, but a Synchronized change is still
      // reported below.
      switch (part)
      {
        case ParameterChange.Description:
          parameter.Description = val;
          break;
        case ParameterChange.Owner:
          parameter.Owner = val;
          break;
        case ParameterChange.FormatOutput:
          parameter.FormatOutput = val;
          break;
        case ParameterChange.FormatInput:
          parameter.FormatInput = val;
          break;
        case ParameterChange.DefaultValue:
          parameter.DefaultValue = val;
          break;
        case ParameterChange.UndefinedValue:
          parameter.UndefinedValue = val;
          break;
        case ParameterChange.Value:
          parameter.Value = val;
          break;
        case ParameterChange.LocalName:
          parameter.LocalName = val;
          break;
        case ParameterChange.UserObject:
          parameter.UserObject = val;
          break;
      }
      // Called directly rather than through the event, so Synchronized is queued even for a
      // parameter the client never subscribed to.
      parameter_AfterChange(parameter, new ParameterEventArgs(ParameterChange.Synchronized));
    }

    internal void ParameterChanged(int nameIndex, ParameterChange part, bool val)
    {
      IParameter parameter = parameterCollection[nameIndex];
      switch (part)
      {
        case ParameterChange.Owner:
          parameter.Owner = val;
          break;
        case ParameterChange.Validating:
          parameter.Validating = val;
          break;
        case ParameterChange.Active:
          parameter.Active = val;
          break;
        case ParameterChange.Enabled:
          parameter.Enabled = val;
          break;
        case ParameterChange.Undefined:
          parameter.Undefined = val;
          break;
        case ParameterChange.DefaultValue:
          parameter.DefaultValue = val;
          break;
        case ParameterChange.UndefinedValue:
          parameter.UndefinedValue = val;
          break;
        case ParameterChange.Value:
          parameter.Value = val;
          break;
        case ParameterChange.UserObject:
          parameter.UserObject = val;
          break;
        case ParameterChange.AlwaysUpdate:
          parameter.AlwaysUpdate = val;
          break;
      }
      parameter_AfterChange(parameter, new ParameterEventArgs(ParameterChange.Synchronized));
    }

    internal void ParameterChanged(int nameIndex, ParameterChange part, byte[] val)
    {
      IParameter parameter = parameterCollection[nameIndex];
      // Only a binary Value is accepted. Other parts return without reporting Synchronized.
      if (part != ParameterChange.Value)
        return;
      int offset = 0;
      // Decoding starts at offset 0 of val.
      parameter.FromBinary(val, ref offset);
      parameter_AfterChange(parameter, new ParameterEventArgs(ParameterChange.Synchronized));
    }

    private void put(int nameIndex, int part, string val)
    {
      StringParameterChange spc = new StringParameterChange();
      spc.collection = this.collection;
      spc.nameIndex = nameIndex;
      spc.part = part;
      // The value is copied into a new string before it is queued.
      spc.val = string.Copy(val);
      modelFacade.Enter(spc);
    }

    private void put(int nameIndex, int part, bool val)
    {
      BoolParameterChange bpc = new BoolParameterChange();
      bpc.collection = this.collection;
      bpc.nameIndex = nameIndex;
      bpc.part = part;
      bpc.val = val;
      modelFacade.Enter(bpc);
    }

    private void put(int nameIndex, int part, byte[] val)
    {
      ByteArrayParameterChange bapc = new ByteArrayParameterChange();
      bapc.collection = this.collection;
      bapc.nameIndex = nameIndex;
      bapc.part = part;
      // The array itself is queued, not a copy.
      bapc.val = val;
      modelFacade.Enter(bapc);
    }

    private int name2Index(string name)
    {
      // A linear search over the cached names in which the first match wins. A name missing from
      // the cache throws.
      for (int i = 0; i < parameterNames.Length; ++i)
      {
        if (parameterNames[i] == name)
          return i;
      }
      throw new Exception("Bad");
    }

    private void parameter_AfterChange(object sender, ParameterEventArgs eventArgs)
    {
      IParameter parameter = (IParameter)sender;
      int nameIndex = name2Index(parameter.Name);
      ParameterChange part = eventArgs.Part;
      switch (part)
      {
        case ParameterChange.None:
          break;
        case ParameterChange.Name:
          put(nameIndex, (int)ParameterChangeSendParts.Name, parameter.Name);
          break;
        case ParameterChange.Description:
          put(nameIndex, (int)ParameterChangeSendParts.Description, parameter.Description);
          break;
        case ParameterChange.Owner:
          break;
        case ParameterChange.Validating:
          put(nameIndex, (int)ParameterChangeSendParts.Validating, parameter.Validating);
          break;
        case ParameterChange.Active:
          put(nameIndex, (int)ParameterChangeSendParts.Active, parameter.Active);
          break;
        case ParameterChange.Enabled:
          put(nameIndex, (int)ParameterChangeSendParts.Enabled, parameter.Enabled);
          break;
        case ParameterChange.Undefined:
          put(nameIndex, (int)ParameterChangeSendParts.Undefined, parameter.Undefined);
          break;
        case ParameterChange.Defaulted:
          put(nameIndex, (int)ParameterChangeSendParts.Defaulted, parameter.Defaulted);
          break;
        case ParameterChange.FormatOutput:
          put(nameIndex, (int)ParameterChangeSendParts.FormatOutput, parameter.FormatOutput);
          break;
        case ParameterChange.FormatInput:
          put(nameIndex, (int)ParameterChangeSendParts.FormatInput, parameter.FormatInput);
          break;
        case ParameterChange.DefaultValue:
          break;
        case ParameterChange.UndefinedValue:
          break;
        case ParameterChange.ValueDomain:
          byte[] domain = null;
          int size = doConversion(parameter, out domain);
          // doConversion returns -1 for data types other than Double and Int32, so their domains
          // are not sent.
          if (size > 0)
          {
            this.put(nameIndex, (int)ParameterChangeSendParts.ValueDomain, domain);
          }
          break;
        case ParameterChange.Value:
          // Value changes are always sent in binary form from ToBinary.
          this.put(nameIndex, (int)ParameterChangeSendParts.Value, parameter.ToBinary());
          break;
        case ParameterChange.LocalName:
          put(nameIndex, (int)ParameterChangeSendParts.LocalName, parameter.LocalName);
          break;
        case ParameterChange.UserObject:
          break;
        case ParameterChange.AlwaysUpdate:
          put(nameIndex, (int)ParameterChangeSendParts.AlwaysUpdate, parameter.AlwaysUpdate);
          break;
        case ParameterChange.Text:
          put(nameIndex, (int)ParameterChangeSendParts.Text, parameter.Text());
          break;
        case ParameterChange.Synchronized:
          this.put(nameIndex, (int)ParameterChangeSendParts.Synchronized, parameter.Synchronized);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Packs the first value-domain element, an explicit list, into bytes in this order: an Int16
    /// item count, an Int16 slot length in characters, then one 8-byte double or 4-byte Int32 per
    /// item. When texts exist, it adds one slot per item of that many two-byte characters. It
    /// returns the total byte length, or -1 with a null array for other data types.
    /// </summary>
    private int doConversion(IParameter parameter, out byte[] domain)
    {
      // long version of domain
      int ret = 0;
      switch (parameter.DataType)
      {
        case ParameterDataType.Double:
          ret = 8;
          break;
        case ParameterDataType.Int32:
          ret = 4;
          break;
        default:
          // not supported
          domain = null;
          return -1;
      }

      // Only the first domain element is addressed
      string[] strings = null;
      bool haveStrings = false;
      int numItems, strsz, strbytes;
      int[] len = null;
      int word;
      word = 2; // length of character in bytes

      // check existence of string list
      IValueDomainExplicitList domElem = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
      string[] str = domElem.ListTexts;
      // Only the first text decides whether texts are written, and then all numItems texts are
      // read from str.
      if (str[0] != null) haveStrings = true;
      numItems = domElem.Size;


      int len_of_len = 2;
      int len_of_strn = 2;
      int c = 0;
      int postLen = 0;
      int size = 0;
      strsz = 0;

      int postSize = 0;
      if (haveStrings == true)
      {
        strings = new string[numItems];
        len = new int[numItems];	// single length
        strsz = 0; 	// total length of string element
        postSize = 0;

        for (int k = 0; k < numItems; k++)
        {
          strings[k] = str[k];
          len[k] = strings[k].Length;
          if (len[k] > strsz) strsz = len[k];
        }
        // The slot is one character longer than the longest text, so every slot ends in at least
        // one padding character. Without texts strsz stays 0, and the header carries that 0.
        strsz = strsz + 1; // one for padding 
        strbytes = strsz * word; // total number of byte in each string

        postLen = strbytes;
        postSize = numItems * postLen;
      }


      // preLen is the len of data, depending on type. int or double  
      // will never be 0
      byte[] preArr = new byte[len_of_len + len_of_strn + numItems * ret];
      // first the length
      BitConverter.GetBytes((Int16)numItems).CopyTo(preArr, c);
      c = c + len_of_len;
      // Lenth of domainstrings. Muliply whit 2
      BitConverter.GetBytes((Int16)strsz).CopyTo(preArr, c);
      c = c + len_of_strn;

      switch (parameter.DataType)
      {
        case ParameterDataType.Double:
          for (int k = 0; k < numItems; ++k)
          {
            // Values come from ListValues in item order, each cast to the parameter's data type.
            // BitConverter writes them in the machine's byte order.
            BitConverter.GetBytes((double)domElem.ListValues[k]).CopyTo(preArr, c);
            c = c + ret;
          }
          break;
        case ParameterDataType.Int32:
          for (int k = 0; k < numItems; ++k)
          {
            BitConverter.GetBytes((Int32)domElem.ListValues[k]).CopyTo(preArr, c);
            c = c + ret;
          }
          break;
      }

      // Check if strings are defined
      // define size of new array 
      size = preArr.Length + postSize;
      // Three Int32 items with texts "a", "bcd" and "ef" give a strsz of 4 and 8-byte slots.
      // postSize is then 24, preArr is 2 + 2 + 12 = 16 bytes, and size is 40.
      byte[] big_byte_array = new byte[size];
      // Copying the prelarge array
      preArr.CopyTo(big_byte_array, 0);

      if (haveStrings == true)
      {
        byte[] post_byte_array = new byte[numItems * postLen];
        c = 0;
        for (int k = 0; k < numItems; k++)
        {
          for (int u = 0; u < len[k]; u++)
          {
            // Each character takes two bytes from BitConverter, written at the slot start plus its
            // position times word.
            BitConverter.GetBytes(strings[k][u]).CopyTo(post_byte_array, c + u * word);
          }
          for (int u = len[k]; u < strsz; u++)
            BitConverter.GetBytes('\u00A4').CopyTo(post_byte_array, c + u * word); // padding
          c = c + strsz * word;
        }
        // Copying the data to the large array
        post_byte_array.CopyTo(big_byte_array, preArr.Length);
      }

      // return the byte array as output
      domain = big_byte_array;
      return size;
    }
    public virtual void Dispose()
    {
      GC.SuppressFinalize(this);
      Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      if ((disposing == true) && (disposed == false))
      {
        // Subscriptions are removed only once. The finalizer path, with disposing false, leaves
        // them in place.
        RemoveAllSubscribtions();
        disposed = true;
      }
    }
    ~FacadeParameterCollection()
    {
      Dispose(false);
    }

    private IParameterCollection parameterCollection;
    private int collection;
    private ModelFacade modelFacade;
    private string[] parameterNames;
    private bool disposed;
  }
}
