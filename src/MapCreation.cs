// The MapCreation namespace that TouchPanelEventScript imports; nothing in it is used.
namespace MapCreation
{
}
