// Stand-in for FMOD's C# API (low level and Studio): no sound is made; event instances, channel
// groups and DSPs only keep their state.
using System;
using System.Collections.Generic;

namespace FMOD
{
    /// <summary>
    /// The Studio System hands out one low-level System, whose createDSP wraps a description in a
    /// DSP; channel groups and event instances record calls and report invalid handles.
    /// </summary>
    public enum RESULT { OK, ERR_DSP_DONTPROCESS, ERR_INVALID_HANDLE }
    public enum CHANNELCONTROL_DSP_INDEX { FADER = -2 }
    public enum CHANNELMASK : uint { }
    public enum SPEAKERMODE { }
    public struct DSP_STATE { }

    public delegate RESULT DSP_READCALLBACK(ref DSP_STATE dsp_state, IntPtr inbuffer, IntPtr outbuffer, uint length, int inchannels, ref int outchannels);
    public delegate RESULT DSP_RELEASECALLBACK(ref DSP_STATE dsp_state);
    public delegate RESULT DSP_RESETCALLBACK(ref DSP_STATE dsp_state);
    public delegate RESULT DSP_SHOULDIPROCESS_CALLBACK(ref DSP_STATE dsp_state, bool inputsidle, uint length, CHANNELMASK inmask, int inchannels, SPEAKERMODE speakermode);

    public struct DSP_DESCRIPTION
    {
        public char[] name;
        public uint version;
        public int numinputbuffers;
        public int numoutputbuffers;
        public DSP_READCALLBACK read;
        public DSP_RELEASECALLBACK release;
        public DSP_RESETCALLBACK reset;
        public DSP_SHOULDIPROCESS_CALLBACK shouldiprocess;
    }

    public class DSP
    {
        DSP_DESCRIPTION description;
        DSP_STATE state;
        internal DSP(DSP_DESCRIPTION description) { this.description = description; }

        public RESULT release()
        {
            return description.release != null ? description.release(ref state) : RESULT.OK;
        }
    }

    public class ChannelGroup
    {
        readonly List<ChannelGroup> groups = new List<ChannelGroup>();
        readonly List<DSP> dsps = new List<DSP>();

        // No banks define the mixer here, so a sub-group exists once it is asked for.
        public RESULT getGroup(int index, out ChannelGroup group)
        {
            while (groups.Count <= index)
                groups.Add(new ChannelGroup());
            group = groups[index];
            return RESULT.OK;
        }

        /// <summary>
        /// The index is ignored and the DSP is appended, unlike FMOD, which inserts it at that
        /// position in the group's chain.
        /// </summary>
        public RESULT addDSP(CHANNELCONTROL_DSP_INDEX index, DSP dsp)
        {
            dsps.Add(dsp);
            return RESULT.OK;
        }

        public RESULT removeDSP(DSP dsp)
        {
            return dsps.Remove(dsp) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Nothing is recorded here, unlike FMOD, which silences the group's output.
        /// </summary>
        public RESULT setMute(bool mute)
        {
            return RESULT.OK;
        }
    }

    public class System
    {
        public RESULT createDSP(ref DSP_DESCRIPTION description, out DSP dsp)
        {
            dsp = new DSP(description);
            return RESULT.OK;
        }
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public class System
    {
        readonly FMOD.System lowLevelSystem = new FMOD.System();

        public RESULT getLowLevelSystem(out FMOD.System system)
        {
            system = lowLevelSystem;
            return RESULT.OK;
        }
    }

    public class EventInstance
    {
        bool playing, released;
        float volume = 1f;
        int timelinePosition;

        // A released instance is freed once it stops playing; its handle is invalid from then on.
        bool freed { get { return released && !playing; } }

        RESULT Set(Action change)
        {
            if (freed)
                return RESULT.ERR_INVALID_HANDLE;
            change();
            return RESULT.OK;
        }

        public RESULT start() { return Set(() => playing = true); }
        /// <summary>
        /// The mode is ignored and the instance stops at once, whereas FMOD with ALLOWFADEOUT keeps
        /// it playing through its fade-out.
        /// </summary>
        public RESULT stop(STOP_MODE mode) { return Set(() => playing = false); }
        public RESULT setVolume(float volume) { return Set(() => this.volume = volume); }
        public RESULT setTimelinePosition(int position) { return Set(() => timelinePosition = position); }
        public RESULT release() { return Set(() => released = true); }

        public RESULT getVolume(out float volume)
        {
            volume = this.volume;
            return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getTimelinePosition(out int position)
        {
            position = timelinePosition;
            return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
