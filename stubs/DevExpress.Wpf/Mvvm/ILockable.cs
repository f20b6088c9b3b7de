// Stand-in for DevExpress MVVM: a collection whose changes can be batched between BeginUpdate and EndUpdate.
namespace DevExpress.Mvvm
{
    public interface ILockable
    {
        void BeginUpdate();
        void EndUpdate();
    }
}
