namespace ALDAREX
{
    /// <summary>サウンド設定(音量・ミュート)を保持するコンフィグ</summary>
    public interface IConfigSound
    {
        /// <summary>音量を取得する</summary>
        float GetVolume(ELSoundManager.VolumeType type);
        /// <summary>音量を設定する(saveがtrueなら保存する)</summary>
        void SetVolume(ELSoundManager.VolumeType type, float volume, bool save);
        /// <summary>ミュート中か</summary>
        bool isMuteSound();
        /// <summary>ミュートを設定する</summary>
        void MuteSound(bool mute);
    }
}
