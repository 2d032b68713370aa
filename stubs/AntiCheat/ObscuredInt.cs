// Stands in for CodeStage Anti-Cheat (ObscuredTypes): ObscuredInt holds its int as it is (no encryption in a stand-in).
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private readonly int m_value;

        private ObscuredInt(int value)
        {
            m_value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.m_value;
        }
    }
}
