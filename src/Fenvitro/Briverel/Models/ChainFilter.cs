/*
 * Runs a list of child filters in series as one filter. Each real-time buffer goes through the
 * children in order, each output feeding the next, and the result is cached until
 * RT_ResetOutputBuffers clears the flag for this chain and all its children. The chain's frequency
 * response is the product of the children's responses: amplitudes are multiplied and phases added.
 * Sample rate, buffer size, lock object, stream buffers, state and audio I/O lists are stored here
 * and pushed down to the children collection when set, and IsDirty notifications climb through the
 * parents list.
 */
using System;
using System.Collections.Generic;
using Fenvitro.Briverel.StreamService;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Fenvitro.Briverel.Models
{
  public class ChainFilter<T>: IFilter, ITransfer where T: IFilter
  {
    /// <summary>
    /// Backing store for Children; once assigned through the setter, the collection's
    /// parentOfChildren points back to this chain.
    /// </summary>
    private FiltersCollection<T> _childrens;

    public FiltersCollection<T> Children { 
      get {
        return _childrens;
      }

      // Assigning a collection also makes this chain its parent, which is why the constructor goes
      // through this setter rather than the field.
      set {
        _childrens = value;
        _childrens.parentOfChildren = this;
      }
    }

    /// <summary>
    /// Result of the last RT_ProcessBuffer, reused while _computedBuffer is true.
    /// </summary>
    private AudioBuffer _outputBuffer;
    private Boolean _computedBuffer = false;

    [XmlIgnore]
    public List<IFilter> parents 
    {
      get { return _parents;  }
      private set {}
    }
    /// <summary>
    /// Filters that contain this one; IsDirty walks up through them.
    /// </summary>
    private List<IFilter> _parents = new List<IFilter>();

    public ChainFilter () 
    {
      Children = new FiltersCollection<T>();
    }
            
    [XmlIgnore]
    public LockObject lockObject
    {
      get {
        return _lockObject;
      }
      set {
        _lockObject = value;
        Children.lockObject = _lockObject;
      }
    }
    private LockObject _lockObject;

    /// <summary>
    /// Must run before each new processing pass; without it RT_ProcessBuffer keeps returning the
    /// buffer cached in the earlier pass.
    /// </summary>
    public void RT_ResetOutputBuffers()
    {
      _computedBuffer = false;

      for(int i=0; i<Children.Count; i++)
      {
        Children[i].RT_ResetOutputBuffers();
      }
    }
    
    public void RT_ProcessBuffer(AudioBuffer inputBuffer, out AudioBuffer outputBuffer)
    {
      // A second call before a reset returns the stored buffer without running the children again,
      // even if a different input buffer is passed.
      if(_computedBuffer == true)
      {
        outputBuffer = _outputBuffer;
        return;
      }

      // traitement de l'audio en appellant la méthode RT_ProcessBuffer des filtres contenus dans ce chainfilter
      // s'il y a plusieurs filtres on relie les buffers obtenus à chaque itération

      AudioBuffer currentInputBuffer = null;

      // With no children the input passes straight through as the output.
      if(Children.Count == 0) currentInputBuffer = inputBuffer;

      // Child i reads the buffer child i-1 wrote: with three children, the input goes to child 0,
      // its output to child 1, and child 2's output becomes the chain's output.
      for(int i=0;i<Children.Count;i++)
      {
        AudioBuffer intermediateInputBuffer;
        if(i==0)
        {
          intermediateInputBuffer = inputBuffer;
        }
        else
        {
          intermediateInputBuffer = currentInputBuffer;
        }
        
        Children[i].RT_ProcessBuffer(intermediateInputBuffer, out currentInputBuffer);
      }

      _outputBuffer = currentInputBuffer;
      _computedBuffer = true;

      // le buffer obtenu est renvoyé en sortie
      outputBuffer = _outputBuffer;
    }

    // le transfertFunction est une méthode qui calcule la réponse en fréquence du filtre en fonction des différents paramètres
    public void getTransfertFunction(Double[] frequencies, out PolarComplex[] out_transfer)
    {
      // out_tmp holds the running product once a second response is found; a lone first response
      // is returned as is, without copying.
      PolarComplex[] out_tmp = null;
      Int32 frequenciesCount = frequencies.Length;
      out_transfer = null;

      Int32 filtersFoundCount = 0;

      foreach(T filter in Children)
      {
        PolarComplex[] filterTransfert;
        filter.getTransfertFunction(frequencies, out filterTransfert);
        // Children returning null are skipped and don't count as a factor; if no child returns an
        // array, out_transfer stays null.
        if(filterTransfert != null)
        {
          filtersFoundCount++;
          switch(filtersFoundCount)
          {
            case 1:
              out_transfer = filterTransfert;
                  break;
            
            // The first response is copied before multiplying, so the first child's own array is
            // left unchanged. Example at one frequency: amplitudes 0.5 and 2 give 1.0, and phases
            // 0.1 and 0.2 give 0.3.
            case 2:
              out_tmp = new PolarComplex[frequenciesCount];
              for(Int32 i=0;i<frequenciesCount;i++)
              {
                out_tmp[i].amplitude = out_transfer[i].amplitude;
                out_tmp[i].phase = out_transfer[i].phase;
              }

              for(Int32 i=0;i<frequenciesCount;i++)
              {
                out_tmp[i].amplitude *= filterTransfert[i].amplitude;
                out_tmp[i].phase += filterTransfert[i].phase;
              }
              out_transfer = out_tmp;
              break;

            // Third and later responses multiply into the same out_tmp array, which out_transfer
            // already references.
            default:
              for(Int32 i=0;i<frequenciesCount;i++)
              {
                out_tmp[i].amplitude *= filterTransfert[i].amplitude;
                out_tmp[i].phase += filterTransfert[i].phase;
              }
              break;
          }
        }
      }
    }

    [XmlIgnore]
    public int sampleRate
    {
      get 
      {
        return _sampleRate;
      }
      set
      {
        _sampleRate = value;
        Children.sampleRate = _sampleRate;
      }
    }
    private int _sampleRate;

    [XmlIgnore]
    public int bufferSize
    {
      get 
      {
        return _bufferSize;
      }
      set
      {
        _bufferSize = value;
        Children.bufferSize = _bufferSize;
      }
    }
    private int _bufferSize;

    [XmlIgnore]
    public StreamInputBuffers RT_inputBuffers
    {
      set 
      {
        // Only a new reference is forwarded to the children; setting the same object again does
        // nothing.
        if(value != _inputBuffers)
        {
          _inputBuffers = value;
          Children.inputChannels = _inputBuffers;
        }
      }
    }
    private StreamInputBuffers _inputBuffers;

    [XmlIgnore]
    public StreamOutputBuffers RT_outputBuffers
    {
      set 
      {
        if(value != _outputBuffers)
        {
          _outputBuffers = value;
          Children.outputChannels = _outputBuffers;
        }
      }
    }
    private StreamOutputBuffers _outputBuffers;

    [XmlIgnore]
    public FilterState.State state
    {
      set
      {
        Children.state = value;
      }
    }
      
    [XmlIgnore]
    public ObservableCollection<AudioIODescriptor> audioInputs
    {
      get {
        return _audioInputs;
      }
      set {
        _audioInputs = value;
        Children.audioInputs = _audioInputs;
      }
    }
    private ObservableCollection<AudioIODescriptor> _audioInputs;

    [XmlIgnore]
    public ObservableCollection<AudioIODescriptor> audioOutputs
    {
      get {
        return _audioOutputs;
      }
      set {
        _audioOutputs = value;
        Children.audioOutputs = _audioOutputs;
      }
    }
    private ObservableCollection<AudioIODescriptor> _audioOutputs;

    //Mécanisme de notification qui signale que ce filtre a été modifié. A utiliser quand on veut rafraîchir les graphiques d'un ensemble de filtres qui dépendent du même paramètre par exemple
    public event EventHandler OnIsDirty;
    /// <summary>
    /// Raises OnIsDirty on this chain, then calls IsDirty on each parent, so the notice travels up
    /// to every enclosing filter.
    /// </summary>
    public void IsDirty()
    {
        if(OnIsDirty != null) OnIsDirty(this, EventArgs.Empty);

        foreach(IFilter filter in parents)
        {
            filter.IsDirty();
        }
    }
  }
}
