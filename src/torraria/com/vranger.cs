// Imported by Item.cs, ItemNormal.cs and ItemObstruction.cs; holds nothing they use.
namespace torraria.com.vranger
{
}
