namespace QEAE
{
}
