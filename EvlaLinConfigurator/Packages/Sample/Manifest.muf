<?xml version="1.0" encoding="utf-8"?>
<!-- Sample device package: the configurations, culture, device definitions and conversion of the two simulated controllers. -->
<Muf>
  <Configurations><Configuration FileName="EvlaLin.xml"/><Configuration FileName="GSC400.xml"/></Configurations>
  <Cultures><Culture FileName="MM1-en-US.xml"/></Cultures>
  <Devices><Device FileName="DevEvlaLin.xml"/><Device FileName="DevGSC400.xml"/></Devices>
  <Conversions><Conversion FileName="ConvEvlaLinToGSC400.xml"/></Conversions>
</Muf>
