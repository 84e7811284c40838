namespace NordaTro
{
}
