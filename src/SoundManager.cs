/*
 * Keeps one shared instance, made on the first read of Controller, that holds sound effects and
 * background songs loaded by name from the content folder. Load must run before any play call,
 * because the play and music methods look names up in its dictionaries and do nothing for unknown
 * names. Each effect played is kept in a list that Update prunes once it stops. SoundEnabled gates
 * new effects and music starts but does not stop anything already playing. The volume properties
 * pass straight through to the framework's global music and effect volumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using System.IO;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class SoundManager
    {
        /// <summary>
        /// Set on the first read of Controller and returned on every later read.
        /// </summary>
        private static SoundManager m_sndSound;
        private static readonly string PATH_SOUND_BANK = "Sound";
        /// <summary>
        /// The leading backslash lets this be appended directly to content asset names; Load trims
        /// it before building a disk path.
        /// </summary>
        private static readonly string PATHEXT_SOUNDEFFECT = "\\SoundEffects";
        private static readonly string PATHEXT_BGMUSIC = "\\Music";

        private Dictionary<string, SoundEffect> m_dicSoundEffects;
        private Dictionary<string, Song> m_dicBGMusic;
        /// <summary>
        /// Ends up holding the last song Load reads from the music folder.
        /// </summary>
        private Song m_sBGMusic;
        /// <summary>
        /// Holds every instance started by PlaySound until Update sees it stopped.
        /// </summary>
        private List<SoundEffectInstance> mPlayingSounds;

        /// <summary>
        /// Read by the PlaySound overloads, PlayMusic and ChangeMusic; PauseMusic ignores it.
        /// </summary>
        private bool mSoundEnabled;

        public bool SoundEnabled
        {
            get
            {
                return mSoundEnabled;
            }
            set
            {
                mSoundEnabled = value;
            }
        }


        /// <summary>
        /// Private, so the only instance comes from Controller.
        /// </summary>
        private SoundManager()
        {
            m_dicSoundEffects = new Dictionary<string, SoundEffect>();
            m_dicBGMusic = new Dictionary<string, Song>();
            mSoundEnabled = true;
            mPlayingSounds = new List<SoundEffectInstance>();
        }

        public float MusicVolume
        {
            get
            {
                return MediaPlayer.Volume;
            }
            set
            {
                MediaPlayer.Volume = value;
            }
        }

        public float SoundEffectVolume
        {
            get
            {
                return SoundEffect.MasterVolume;
            }
            set
            {
                SoundEffect.MasterVolume = value;
            }
        }

        public static SoundManager Controller
        {
            get
            {
                if (m_sndSound == null)
                    return m_sndSound = new SoundManager();
                else
                    return m_sndSound;
            }
        }

        public void Load(ContentManager Content)
        {
            List<string> listFiles;
            string content;
            string baseName;
            char[] delimiterChars = { '.', '/', '\\' };

            // The folders are found under the content root beside the program, wherever it is
            // started from.
            String strPathBank = Path.Combine(AppContext.BaseDirectory, Content.RootDirectory, PATH_SOUND_BANK);
            // Without the trim, Path.Combine would treat "\Music" as rooted and drop the bank path
            // in front of it.
            String strPathBGMus = Path.Combine(strPathBank, PATHEXT_BGMUSIC.TrimStart('\\'));

            // GetFiles is not recursive, so only files directly in Sound become effects; the Music
            // subfolder is read separately below.
            if (Directory.Exists(strPathBank))
            {
                //Check contents of directory for files
                listFiles = Directory.GetFiles(strPathBank).ToList<string>();

                //Trim file extensions from files, load sound, add to dictionary
                for (int i = 0; i < listFiles.Count; i++)
                {
                    // The key is the file name up to its first dot, e.g. "Door.Open.xnb" gives
                    // "Door". Files that share that prefix map to one key, and only the first one
                    // added is stored.
                    baseName = Path.GetFileName(listFiles.ElementAt(i)).Split('.')[0];
                    content = baseName.Split(delimiterChars).Last();
                    // Load the sound.
                    SoundEffect soundEffect = Content.Load<SoundEffect>(PATH_SOUND_BANK + "\\" + content);
                    // Store it in the sound bank.
                    if (m_dicSoundEffects.ContainsKey(content) == false)
                        m_dicSoundEffects.Add(content, soundEffect);
                }
            }

            if (Directory.Exists(strPathBGMus))
            {
                //Check contents of directory for files
                listFiles = Directory.GetFiles(strPathBGMus).ToList<string>();

                //Trim file extensions from files, load sound, add to dictionary
                for (int i = 0; i < listFiles.Count; i++)
                {
                    baseName = Path.GetFileName(listFiles.ElementAt(i)).Split('.')[0];
                    content = baseName.Split(delimiterChars).Last();
                    // Load the sound.
                    Song music = Content.Load<Song>(PATH_SOUND_BANK + PATHEXT_BGMUSIC + "\\" + content);
                    // Store it in the sound bank.
                    if (m_dicBGMusic.ContainsKey(content) == false)
                        m_dicBGMusic.Add(content, music);
                    // After the loop this is whichever song came last in the folder listing.
                    m_sBGMusic = music;
                }
            }
        }

        /// <summary>
        /// Plays at 0.75, which is then scaled by SoundEffectVolume. It returns null when sound is
        /// disabled or the name was never loaded, so callers must check.
        /// </summary>
        public SoundEffectInstance PlaySound(string name)
        {
            SoundEffect sound;

            if (m_dicSoundEffects.TryGetValue(name, out sound) && mSoundEnabled == true)
            {
                SoundEffectInstance effectInstance = sound.CreateInstance();
                effectInstance.Volume = 0.75f;
                effectInstance.Play();
                mPlayingSounds.Add(effectInstance);
                return effectInstance;
            }

            return null;
        }

        /// <summary>
        /// Same as above, but the caller picks the instance volume.
        /// </summary>
        public SoundEffectInstance PlaySound(string name, float volume)
        {
            SoundEffect sound;

            if (m_dicSoundEffects.TryGetValue(name, out sound) && mSoundEnabled == true)
            {
                SoundEffectInstance effectInstance = sound.CreateInstance();
                effectInstance.Volume = volume;
                effectInstance.Play();
                mPlayingSounds.Add(effectInstance);
                return effectInstance;
            }

            return null;
        }

        /// <summary>
        /// Unlike the other overloads, this returns the shared SoundEffect rather than the playing
        /// instance, so the caller cannot stop or adjust this particular playback. It returns null
        /// in the same cases.
        /// </summary>
        public SoundEffect PlaySound(string name, float volume, float pitch, float pan)
        {
            SoundEffect sound;

            if (m_dicSoundEffects.TryGetValue(name, out sound) && mSoundEnabled == true)
            {
                SoundEffectInstance effectInstance = sound.CreateInstance();
                effectInstance.Pitch = pitch;
                effectInstance.Volume = volume;
                effectInstance.Pan = pan;
                effectInstance.Play();
                mPlayingSounds.Add(effectInstance);
                return sound;
            }

            return null;
        }

        /// <summary>
        /// Resume only continues a paused song; a song has to be started through ChangeMusic first.
        /// </summary>
        public void PlayMusic()
        {
            if (mSoundEnabled == true)
                MediaPlayer.Resume();
        }

        public void PauseMusic()
        {
            MediaPlayer.Pause();
        }

        /// <summary>
        /// Replaces any current song, starts from the beginning and loops. An unknown name or
        /// disabled sound leaves the current music untouched.
        /// </summary>
        public void ChangeMusic(string name)
        {
            Song song;

            if (m_dicBGMusic.TryGetValue(name, out song) && mSoundEnabled == true)
            {
                MediaPlayer.Play(song);
                MediaPlayer.IsRepeating = true;
            }
        }

        /// <summary>
        /// Same as above, but playback starts at playPosition.
        /// </summary>
        public void ChangeMusic(string name, TimeSpan playPosition)
        {
            Song song;

            if (m_dicBGMusic.TryGetValue(name, out song) && mSoundEnabled == true)
            {
                MediaPlayer.Play(song, playPosition);
                MediaPlayer.IsRepeating = true;
            }
        }

        /// <summary>
        /// Must be called regularly, or finished instances pile up in mPlayingSounds.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Walking backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int index = mPlayingSounds.Count - 1; index >= 0; index--)
            {
                if (mPlayingSounds[index].State == SoundState.Stopped)
                {
                    mPlayingSounds.RemoveAt(index);
                }
            }
        }
    }
}
