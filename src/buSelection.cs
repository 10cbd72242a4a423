/*
 * Holds selection records with an on/off State that defaults to true. The restore variant also
 * links a buTreeNode, which the one-argument constructor leaves null.
 */
using System.Windows.Forms;

namespace BogUp
{
    abstract class buSelection
    {
        public bool State = true;
    }

    class buRestoreSelection : buSelection
    {
        public buTreeNode FileInfo;

        public buRestoreSelection(bool state)
        {
            State = state;
        }
        public buRestoreSelection(bool state, buTreeNode fileInfo)
        {
            State = state;
            FileInfo = fileInfo;
        }
    }
}
