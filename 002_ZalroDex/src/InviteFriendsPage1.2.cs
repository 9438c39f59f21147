namespace ZalroDex
{
}
