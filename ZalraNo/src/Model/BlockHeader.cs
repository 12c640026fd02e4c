/*
 * Mutable holder for the four header fields of a data block: blocks left, block id, a short info
 * value and a data length. It does no parsing or validation of its own.
 */
namespace ZalraNo.Model
{
    public class BlockHeader
    {
        private int noOfBlocksLeft;
        private int blockId;
        private short info;
        private long dataLength;

        public int NoOfBlocksLeft
        {
            get { return noOfBlocksLeft; }
            set { noOfBlocksLeft = value; }
        }
        public int BlockId
        {
            get { return blockId; }
            set { blockId = value; }
        }
        public short Info {
            get { return info; }
            set { info = value; }
        }
        public long DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }
    }
}
