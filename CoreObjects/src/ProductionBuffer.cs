using System.Collections;
using System.Collections.Generic;

namespace Wavelet_Tracker
{
    /// <summary>
    /// Two circular queues use ever-growing counters taken modulo numBuffers. The producer fills
    /// eventBuffers, the renderer turns them into workBuffers, and audioCallback hands those out.
    /// </summary>
    public class ProductionBuffer
    {
        public int numBuffers;

        #region Circular Queues

        // Rendering Queue
        private WorkBuffer blankBuffer;

        private WorkBuffer[] workBuffers = null;
        private int bufferGap;
        public int rendererPlaybackIndex = 0;
        public int rendererWorkingIndex = 0;

        // Production Queue
        public SoundBuffer[] eventBuffers;

        private SoundBuffer emptyBuffer;
        private SoundBuffer masterBuffer;
        private int prodGap;
        public int productionPlaybackIndex = 0;
        public int productionWorkingIndex = 0;
        #endregion

        #region Time Stamping Renderer
        public long bufferTime = 0;
        #endregion

        public ProductionBuffer()
        {
            #region Circular Queues
            // Returned whenever nothing is ready; stamps of -1 mark it as silence rather than
            // rendered audio.
            blankBuffer = new WorkBuffer(8192);
            blankBuffer.tickStamp = -1;
            blankBuffer.timeStamp = -1;
            masterBuffer = new SoundBuffer();
            emptyBuffer = new SoundBuffer();
            #endregion
        }

        #region Circular Queues
        #region Rendering Queue
        public void createRenderBuffers(int numBuffers, int bufferSize)
        {
            this.numBuffers = numBuffers;
            bufferGap = numBuffers - 1; //By the time SoundFlow has run for numBuffers, an old enough buffer is dead to the audio.
            // prodGap controls the gap between the working production and the renderer.
            // For variable size buffers, be aware that it must be sufficient to deal
            // with extraneous renderer events and thus minimise buffer underrun.
            prodGap = numBuffers / 2;
            // With numBuffers 4, prodGap goes 2, is raised to 3, and stays under bufferGap 3. With
            // 16 it is 8. With 2 it ends at bufferGap, which is 1.
            if (prodGap < 3) prodGap = 3;
            if (prodGap > bufferGap) prodGap = bufferGap;
            workBuffers = new WorkBuffer[numBuffers];
            for (int i = 0; i < numBuffers; i++)
            {
                workBuffers[i] = new WorkBuffer(bufferSize);
            }
        }

        public void clearRenderBuffers()
        {
            foreach (WorkBuffer buf in workBuffers)
            {
                buf.clear();
            }
            rendererPlaybackIndex = 0;
            rendererWorkingIndex = 0;
        }
        #endregion

        #region Production Queue
        public void createEventBuffers()
        {
            // createRenderBuffers must run first, since it sets numBuffers.
            eventBuffers = new SoundBuffer[numBuffers];
            for (int i = 0; i < numBuffers; i++)
            {
                eventBuffers[i] = new SoundBuffer();
            }
        }

        public void clearEventBuffers()
        {
            foreach (SoundBuffer buf in eventBuffers)
            {
                buf.clear();
            }
            masterBuffer.clear();
            productionPlaybackIndex = 0;
            productionWorkingIndex = 0;
        }
        #endregion

        #endregion

        #region Audio Callback
        // This is a consumer - the audio manager is shifting stuff out as soon as it is produced
        // But, it is forbidden to do any blocking
        // SO IF THERE IS NO SOUND THEN IT MUST RETURN AN EMPTY SOUND!
        // Also - this buffer *must* be disposed of within the audio manager..
        public WorkBuffer audioCallback()
        {
            //Return a blank buffer if we've stopped playing.
            //This allows us to dump all used renderbuffers at once (toilet flushing mechanism)
            if (App.audio.state == PlayState.BUFFERED) return blankBuffer;
            else if (rendererPlaybackIndex < rendererWorkingIndex)
            {
                // There is sound to produce:
                WorkBuffer buffer;
                // Indices only grow and the modulo maps them to slots. The check above keeps
                // playback strictly behind the working index.
                buffer = workBuffers[rendererPlaybackIndex % numBuffers];
                rendererPlaybackIndex++;
                return buffer;
            }
            else return blankBuffer; // Coincidence or bug... but hopefully better than freezing the load of sh*t.
        }
        #endregion

        #region Rendering Callback
        public WorkBuffer renderingCallback()
        {
            //When we get here, we want to know that the producer is at least STARTED producing audio
            //AND that the rendering buffer is not allowed to come too close to the playback buffer.
            if (!rendererBuffered())
            {
                if (producerBuffered())
                {
                    WorkBuffer buffer = workBuffers[rendererWorkingIndex % numBuffers];

                    // Swap dataset - only SoundFlowRenderer/this method touches the masterBuffer
                    // so we don't need locking
                    SoundBuffer swapBuffer = masterBuffer;
                    // The collected events move into the work buffer by reference, and a fresh
                    // master takes new events. The buffer being rendered is never added to
                    // afterwards.
                    masterBuffer = new SoundBuffer();

                    // Give the buffer used to put the sound into
                    // the data to render
                    buffer.events = swapBuffer;
                    rendererWorkingIndex++;
                    // Taking the master counts as playing one production slot, which frees room
                    // for productionCallback.
                    productionPlaybackIndex++;
                    return buffer;
                }
            }
            return null;
        }

        public bool rendererBuffered()
        {
            // Exactly bufferGap ahead means full. The renderer checks this before each increment,
            // so the gap never exceeds bufferGap and the renderer never reuses a slot audio may
            // still be reading.
            return (rendererWorkingIndex - rendererPlaybackIndex) == bufferGap;
        }
        #endregion

        #region Production Callback
        public SoundBuffer productionCallback()
        {
            if (!producerBuffered())
            {
                // The caller fills this slot. Its events reach masterBuffer only on the next call,
                // when the previous slot is merged.
                SoundBuffer buffer = eventBuffers[productionWorkingIndex % numBuffers];

                // Add the contents of last iteration's event buffer
                // to the master buffer.
                {
                    if (productionWorkingIndex > 0)
                    {
                        masterBuffer.addAllEvents(eventBuffers[(productionWorkingIndex - 1) % numBuffers],true);
                    }
                }

                productionWorkingIndex++;
                return buffer;
            }
            return null;
        }

        public bool producerBuffered()
        {
            // The producer may run at most prodGap slots ahead of what the renderer has consumed.
            return (productionWorkingIndex - productionPlaybackIndex) >= prodGap;
        }
        #endregion


    }
}
