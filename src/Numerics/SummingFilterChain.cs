/*
 * Mixes several filters in parallel: each child gets the same input buffer, and the outputs that
 * are not null are summed into one buffer. getTransfertFunction adds the children's frequency
 * responses as complex numbers. Sample rate, buffer size, lock, I/O descriptors and state are
 * stored as needed and pushed down to the Filters collection. Processing runs once per cycle:
 * RT_ResetOutputBuffers clears the dirty flag and resets the children, the first RT_ProcessBuffer
 * after it computes the mix, and later calls before the next reset return the cached result.
 */
using System;
using System.Collections.Generic;
using Fenvitro.Briverel.StreamService;
using Fenvitro.Briverel.Models;
using System.Collections.ObjectModel;

namespace Numerics
   {
   internal sealed class SummingFilterChain : IFilter, ITransfer
      {
      #region Construction
      public SummingFilterChain()
         {
         Filters                          = new FiltersCollection<IFilter>();
         output                           = new AudioBuffer();
         result                           = null;
         dirty                            = false;
         }
      #endregion

      #region Properties
      /// <summary>
      /// Assigning a collection makes this chain its parentOfChildren. The setter does not push the
      /// stored sample rate, buffer size or lock to the new collection, so Filters must be assigned
      /// before those setters.
      /// </summary>
      public FiltersCollection<IFilter> Filters
         {
         get { return _Children; }
         set
         {
         _Children = value;
         _Children.parentOfChildren = this;
         }
         }

      [System.Xml.Serialization.XmlIgnore]
      public List<IFilter> parents
         {
         get
         {
         return _parents;
         }
         private set
         {
         }
         }
      
      #region IFilter members
      [System.Xml.Serialization.XmlIgnore]
      public LockObject lockObject
         {
         get
            {
            return _lockObject;
            }
         set
            {
            _lockObject = value;
            Filters.lockObject = _lockObject;
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public int sampleRate
         {
         get 
            {
            return _sampleRate;
            }
         set 
            {
            _sampleRate = value;
            Filters.sampleRate = _sampleRate;
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public int bufferSize
         {
         get
            {
            return _blockFrames;
            }
         set
            {
            _blockFrames = value;
            Filters.bufferSize = _blockFrames;
            // Reallocates the summing buffer at the new frame count and discards its previous
            // contents; this must happen before any cycle in which two or more children produce
            // output.
            output.data = new double[_blockFrames];
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public Fenvitro.Briverel.StreamService.StreamInputBuffers RT_inputBuffers
         {
         set
            {
            Filters.inputChannels = value;
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public Fenvitro.Briverel.StreamService.StreamOutputBuffers RT_outputBuffers
         {
         set
            {
            Filters.outputChannels = value;
            }
         }
         
      [System.Xml.Serialization.XmlIgnore]
      public FilterState.State state
         {
            set 
            {
            Filters.state = value;
            }
         }

      [System.Xml.Serialization.XmlIgnore]
      public ObservableCollection<AudioIODescriptor> audioInputs
         {
         get
         {
         return _audioInputs;
         }
         set
         {
         _audioInputs = value;
         Filters.audioInputs = _audioInputs;
         }
         }

      [System.Xml.Serialization.XmlIgnore]
      public ObservableCollection<AudioIODescriptor> audioOutputs
         {
         get
         {
         return _audioOutputs;
         }
         set
         {
         _audioOutputs = value;
         Filters.audioOutputs = _audioOutputs;
         }
         }

      /// <summary>
      /// Clearing dirty re-arms RT_ProcessBuffer, so this call has to come before each cycle's
      /// processing.
      /// </summary>
      public void RT_ResetOutputBuffers()
         {
         dirty                             = false;

         for (int idx = 0; idx < Filters.Count; idx++)
            {
            Filters[idx].RT_ResetOutputBuffers();
            }
         }

      public void RT_ProcessBuffer( Fenvitro.Briverel.StreamService.AudioBuffer inputBuffer, out Fenvitro.Briverel.StreamService.AudioBuffer outputBuffer )
         {
         Fenvitro.Briverel.StreamService.AudioBuffer chainResult;
         bool f_dest_ok = true;

         // Once dirty is true the loop is skipped and result still holds the last mix, so repeated
         // pulls within one cycle run the children only once.
         if (!dirty)
            {
            result      = null;

            for (int idx = 0; idx < Filters.Count; idx++)
               {
               Filters[idx].RT_ProcessBuffer(inputBuffer, out chainResult);

               // A child that returns null adds nothing to the mix.
               if (chainResult != null)
                  {
                  // The first output is kept by reference, so with a single contributing child the
                  // caller receives that child's own buffer and no addition happens.
                  if (result == null)
                     {
                     f_dest_ok = true;
                     result = chainResult;
                     }
                     else
                     {         
                     // f_dest_ok means output does not yet hold a running sum. Example: outputs A,
                     // null, B, C give result = A, then output = A + B with result pointing to
                     // output, then C is added into output.
                     if (f_dest_ok)
                        {
                        f_dest_ok = false;
                        AudioBuffer.AddTwoBuffersAndCopyToDest( result, chainResult , output );
                        result = output;
                        }
                        else
                        {
                        AudioBuffer.AddBuffer( chainResult , output  );
                        }
                     }
               }
               }
            dirty       = true;
            }

         // Null when no child produced output; after a mix of two or more, this is the shared
         // output buffer that the next cycle overwrites.
         outputBuffer = result;
         }

      // Frequency domain output of filters
      public void getTransfertFunction(double[] frequencies, out PolarComplex[] out_transfer)
         {
         // One entry per frequency; each child's array is read at the same indices, so it needs at
         // least that many entries.
         int t_numChannels = frequencies.Length;

         PolarComplex[] transfert = new PolarComplex[t_numChannels];
         
         // Initialize to zero
         for (int i = 0; i < t_numChannels; i++)
            {
            transfert[i].amplitude = 0;
            transfert[i].phase     = 0;
            }


         // With no filters, every frequency keeps amplitude 0 and phase 0.
         foreach(IFilter filter in Filters)
            {
            PolarComplex[] channelTransfert;
            filter.getTransfertFunction(frequencies, out channelTransfert);
            
            for (int i = 0; i < t_numChannels; i++)
               {
               double amp1   =  transfert[i].amplitude;
               double amp2   =  channelTransfert[i].amplitude;

               double theta1 = transfert[i].phase;
               double theta2 = channelTransfert[i].phase;

               // Phases are in degrees, so each term is converted to Cartesian form, added, and
               // converted back. Example: amplitude 1 at 0° plus amplitude 1 at 90° gives x = 1
               // and y = 1, which is amplitude √2 ≈ 1.414 at 45°.
               double x1     = amp1* Math.Cos(theta1*(Math.PI/180)); 
               double x2     = amp2* Math.Cos(theta2*(Math.PI/180));
               
               double y1     = amp1* Math.Sin(theta1*(Math.PI/180));
               double y2     = amp2* Math.Sin(theta2*(Math.PI/180));

               double x      = x1 + x2;
               double y      = y1 + y2;
               
               double out_amp   = Math.Sqrt(x*x + y*y);
               // Atan2 keeps the quadrant, giving a phase within [-180°, 180°] after conversion; a
               // sum of exactly zero yields phase 0.
               double out_theta = Math.Atan2(y,x);
               
               // Convert radian to degrees
               out_theta = out_theta * 180/Math.PI;
               
               transfert[i].amplitude = out_amp;
               transfert[i].phase     = out_theta;
               }
            }

         out_transfer = transfert;
         }

      public event EventHandler OnIsDirty;
      /// <summary>
      /// Same upward walk as OutputStrip.IsDirty: the local event fires first, then every
      /// registered parent is told.
      /// </summary>
      public void IsDirty( )
         {
         if (OnIsDirty != null)
            OnIsDirty(this, EventArgs.Empty);

         foreach (IFilter filter in parents)
            {
            filter.IsDirty( );
            }
         }
      #endregion
      #endregion

      #region Member variables
      private AudioBuffer output;               //buffer used to compute the summing (needed when there are more than 2 filters to sum)
      private AudioBuffer result;               //result of the latest statement (needed to detect the 2 filters case  
      private bool dirty;                       //flag to detect already processed filter

      private FiltersCollection<IFilter> _Children;     
      private List<IFilter> _parents = new List<IFilter>();
      private ObservableCollection<AudioIODescriptor> _audioInputs;
      private ObservableCollection<AudioIODescriptor> _audioOutputs;

      private int _sampleRate;
      private int _blockFrames;
      private LockObject _lockObject;  
      #endregion
      }
   }
