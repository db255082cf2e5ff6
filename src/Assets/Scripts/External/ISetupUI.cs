namespace ALDAREX
{
    /// <summary>FloatのUIに値を渡し、変更を受け取る</summary>
    public interface ISetupFloatUI
    {
        float GetFloatData(int index);
        void UpdateFloatData(int index, float data);
    }

    /// <summary>BoolのUIに値を渡し、変更を受け取る</summary>
    public interface ISetupBoolUI
    {
        bool GetBoolData(int index);
        void UpdateBoolData(int index, bool data);
    }
}
