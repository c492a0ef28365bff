using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using Numerics;

namespace Fenvitro.Briverel.Models
   {
   /// <summary>
   /// One input strip: a fixed chain of stages in the order input channel, solo/mute, eq, delay,
   /// gain, meter. The matrix runs subChain once per cycle and each routed output reads its result.
   /// The eq and solomute setters rely on these stages staying in the chain.
   /// </summary>
   [Serializable]
   public class InputStrip : IFilter, ITransfer, INotifyPropertyChanged
      {
      public InputStrip()
         {
         _name = "";
         _color        = Colors.White;
         chain         = new ChainFilter<IFilter>( );

         inputchannel       = new ChannelInputFilter();
         inputchannel.number = -1;
         chain.Children.Add(inputchannel);

         // Lists this strip among the chain's parents, the list that dirty propagation walks
         // upward in these filters.
         chain.parents.Add( this );

         _solomute          = new SoloMuteFilter( );
         _solomute.solo     = false;
         _solomute.mute     = false;
         chain.Children.Add( _solomute );
         
         _eq                = new EqFilter( );
         _eq.gainDb         = 0;
         _eq.delayMs        = 0;
         _eq.invert         = false;
         chain.Children.Add(_eq);
         
         delay              = new DelayFilter();
         delay.delayMs      = 0;
         chain.Children.Add(delay);
         
         gain               = new GainRampFilter();
         gain.GainDb        = 0;
         chain.Children.Add(gain);

         vumeterFilter      = new VumeterFilter();
         chain.Children.Add(vumeterFilter);
         }

      /// <summary>
      /// Not written by XmlSerializer, so a reloaded strip keeps the default number until it is
      /// assigned.
      /// </summary>
      [System.Xml.Serialization.XmlIgnore] 
      public int number
         {
         get
         {
         return _number;
         }
         set
         {
         if ( value != _number )
            {
            _number = value;
            NotifyPropertyChanged( "number" );
            IsDirty();
            }
         }
         }

      public string name
         {
         get
         {
         return _name;
         }
         set
         {
         if ( value != _name )
            {
            _name = value;
            NotifyPropertyChanged( "name" );
            IsDirty();
            }
         }
         }

      public EqFilter eq
         {
         get
         {
         return _eq;
         }
         set
         {
         // Precondition: the current _eq must still be in the chain, otherwise IndexOf gives -1
         // and RemoveAt throws. The new stage goes back at the same index, so stage order holds. A
         // deserialized eq arrives through this setter and replaces the default stage.
         int idx = chain.Children.IndexOf(_eq);
         chain.Children.RemoveAt(idx);
         _eq = value;        
         chain.Children.Insert(idx, _eq);     
         IsDirty();
         }
         }       
      /// <summary>
      /// Excluded from XML; solo/mute state is persisted through the solo and mute properties
      /// instead.
      /// </summary>
      [System.Xml.Serialization.XmlIgnore] 
      public SoloMuteFilter solomute
         {
         get
            {
            return _solomute;
            }
         set
            {
            int idx = chain.Children.IndexOf(_solomute);
            chain.Children.RemoveAt(idx);
            _solomute = value;        
            chain.Children.Insert(idx, _solomute);     
            IsDirty();
            }
         }

      [System.Xml.Serialization.XmlIgnore] 
      public VumeterFilter vumeterFilter { get; set; }

      /// <summary>
      /// The strip's own chain, which MatrixFilter runs once per cycle before any matrix element.
      /// </summary>
      [System.Xml.Serialization.XmlIgnore]
      public ChainFilter<IFilter> subChain
         {
         get
         {
         return chain;
         }
         }

      public System.Windows.Media.Color color
         {
         get
         {
         return _color;
         }
         set
         {
         if ( value != _color )
            {
            _color = value;
            NotifyPropertyChanged( "color" );
            IsDirty();
            }
         }
         }

      /// <summary>
      /// Like gainDb, delayMs, solo and mute, this forwards to its stage object and raises
      /// PropertyChanged but not IsDirty.
      /// </summary>
      public int channelNumber
         {
         get
         {
         return inputchannel.number;
         }
         set
         {
         inputchannel.number = value;
         NotifyPropertyChanged("channelNumber");
         }
         }

      public double gainDb
         {
         get
         {
         return gain.GainDb;
         }
         set
         {
         gain.GainDb = value;
         NotifyPropertyChanged("gainDb");
         }
         }
      
      public double delayMs
         {
         get
         {
         return delay.delayMs;
         }
         set
         {
         delay.delayMs = value;
         NotifyPropertyChanged("delayMs");
         }
         }

      public bool solo
         {
         get
         {
         return solomute.solo;
         }
         set
         {
         solomute.solo = value;
         NotifyPropertyChanged("solo");
         }
         }

      public bool mute
         {
         get
         {
         return solomute.mute;
         }
         set
         {
         solomute.mute = value;
         NotifyPropertyChanged("mute");
         }
         }

      private List<IFilter> _parents = new List<IFilter>();    
      [System.Xml.Serialization.XmlIgnore]
      public List<IFilter> parents
         {
         get
         {
         return _parents;
         }
         // The empty private setter keeps the list instance fixed; only its contents change.
         private set
         {
         }
         }
      
      #region IFilter members
      /// <summary>
      /// IFilter settings live only in the chain; the strip keeps no copy, so getters read back
      /// what the chain holds.
      /// </summary>
      [System.Xml.Serialization.XmlIgnore]
      public int sampleRate
         {
         get 
            {
            return chain.sampleRate;
            }
         set 
            {
            chain.sampleRate = value;
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public int bufferSize
         {
         get
            {
            return chain.bufferSize;
            }
         set
            {
            chain.bufferSize = value;
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public LockObject lockObject
         {
         get
            {
            return chain.lockObject;
            }
         set
            {
            chain.lockObject = value;
            }
         }

      /// <summary>
      /// Write-only; the buffers are handed straight to the chain.
      /// </summary>
      [System.Xml.Serialization.XmlIgnore]
      public Fenvitro.Briverel.StreamService.StreamInputBuffers RT_inputBuffers
         {
         set
            {
            chain.RT_inputBuffers = value;
            }
         }

         [System.Xml.Serialization.XmlIgnore]
      public Fenvitro.Briverel.StreamService.StreamOutputBuffers RT_outputBuffers
         {
         set
            {
            chain.RT_outputBuffers = value;
            }
         }
         
      [System.Xml.Serialization.XmlIgnore]
      public   FilterState.State state
         {
            set 
            {
            chain.state = value;
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public System.Collections.ObjectModel.ObservableCollection<AudioIODescriptor> audioInputs
         {
         get
         {
            return chain.audioInputs;
         }
         set
         {
            chain.audioInputs = value;
         }
         }

      [System.Xml.Serialization.XmlIgnore]
      public System.Collections.ObjectModel.ObservableCollection<AudioIODescriptor> audioOutputs
         {
         get
         {
         return chain.audioOutputs;
         }
         set
         {
         chain.audioOutputs = value;
         }
         }

      public void RT_ResetOutputBuffers()
         {
         chain.RT_ResetOutputBuffers();
         }

      public void RT_ProcessBuffer( Fenvitro.Briverel.StreamService.AudioBuffer inputBuffer, out Fenvitro.Briverel.StreamService.AudioBuffer outputBuffer )
         {
         chain.RT_ProcessBuffer(inputBuffer,out outputBuffer);
         }

      // Frequency domain output of filters
      public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfert)
         {
         chain.getTransfertFunction(frequencies,out transfert);
         }

      public event EventHandler OnIsDirty;
      /// <summary>
      /// Raises OnIsDirty, then recurses into every parent; parent links must not form a cycle, or
      /// this never ends.
      /// </summary>
      public void IsDirty()
         {
         if (OnIsDirty != null)
            OnIsDirty(this, EventArgs.Empty);

         foreach (IFilter filter in parents)
            {
            filter.IsDirty();
            }
         }
      #endregion

      #region INotifyPropertyChanged
      public event PropertyChangedEventHandler PropertyChanged;

      protected virtual void NotifyPropertyChanged(string propertyName)
         {
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }

      protected bool SetField<T>(ref T field, T value, string propertyName)
         {
         if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
         field = value;
         NotifyPropertyChanged(propertyName);
         return true; 
         }
      #endregion 
      private int _number;
      private string _name;    
      private EqFilter _eq;
      private SoloMuteFilter _solomute;
      private Color _color;
      
      private ChainFilter<IFilter> chain; 
      private DelayFilter delay;
      private GainRampFilter gain;
      private ChannelInputFilter inputchannel;
      }
   }
